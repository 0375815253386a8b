/*
 * Declares load and unload hooks, plus start and end hooks for frames.
 */
namespace Gaia.Engine
{
    public interface IPlugin
    {
        void Load();
        void Unload();
        void FrameStart();
        void FrameEnd();
    }
}
