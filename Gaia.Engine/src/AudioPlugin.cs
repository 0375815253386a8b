/*
 * Abstract audio base adding nothing to the IPlugin lifecycle App drives.
 */
namespace Gaia.Engine
{
public abstract class AudioPlugin : IPlugin
{

	public abstract void Load();
	public abstract void Unload();
	public abstract void FrameStart();
	public abstract void FrameEnd();
}

}
