namespace Gaia.Engine
{
    unsafe public static partial class Graphics
    {
        /// <summary>
        /// Starts a frame: every stack goes back to one base entry (the screen, the default shader
        /// with fresh params, premultiplied blending, no clip, identity camera and transform) and
        /// the shared mesh takes the next draws.
        /// </summary>
        internal static void Begin()
        {
            targets.Clear();
            targets.Push(null);
            shaders.Clear();
            shaders.Push(defaultShader);
            defaultShader.MakeCurrentInternal();
            blends.Clear();
            blends.Push(BlendMode.Premultiplied);
            clips.Clear();
            clips.Push(false);
            clipRects.Clear();
            clipRects.Push(RectangleI.Empty);
            cameras.Clear();
            cameras.Push(Matrix4x4.Identity);
            transforms.Clear();
            transforms.Push(Matrix3x2.Identity);
            mat = Matrix3x2.Identity;
            parameters.Clear();
            parameters.Push(new ParamValues());
            InvalidateShaderParams();

            SetProj(null);
            texture = defaultTexture;
            mesh = defaultMesh;
            primitiveType = PrimitiveType.Triangles;
            Drawing = true;
            plugin.BeginDrawing();
        }

        /// <summary>
        /// Replaces the current cliprect. Drawing already batched keeps the old one.
        /// </summary>
        public static void SetClipRect(ref RectangleI rect)
        {
            if (!rect.Equals(ref clipRects.Top)) Flush();
            clipRects.SetTop(ref rect);
        }

        /// <summary>
        /// Replaces the current camera matrix. Drawing already batched keeps the old one.
        /// </summary>
        public static void SetCamera(ref Matrix4x4 camera)
        {
            if (!camera.Equals(ref cameras.Top)) Flush();
            cameras.SetTop(ref camera);
        }

        /// <summary>
        /// Replaces the current transformation matrix. It is applied as vertices are added, so
        /// nothing needs to be flushed.
        /// </summary>
        public static void SetTransform(ref Matrix3x2 transform)
        {
            transforms.SetTop(ref transform);
            mat = transform;
        }

        /// <summary>
        /// Pushes a copy of the current params, so values set after this are undone by PopParams.
        /// </summary>
        public static void PushParams()
        {
            var copy = new ParamValues();
            copy.Copy(parameters.Top);
            parameters.Push(copy);
        }
    }
}
