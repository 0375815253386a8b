using System.Collections.Generic;

namespace Gaia.Engine
{
    unsafe public static partial class Graphics
    {
        /// <summary>
        /// Growable stack of render state. The top entry is the active value. Items grows by
        /// doubling from 4, so Count must be at least 1 before the doubling push; growing an empty
        /// array of length zero would stay at zero.
        /// </summary>
        private class GraphicsStack<T>
        {
            public int Count { get; private set; }
            public T[] Items = new T[4];

            /// <summary>
            /// Reserves a slot without writing it, so the new top keeps whatever value was last
            /// stored there.
            /// </summary>
            public void PushNone()
            {
                if (Items.Length == Count)
                    System.Array.Resize<T>(ref Items, Count * 2);
                Count += 1;
            }

            public void Push(ref T item)
            {
                if (Items.Length == Count)
                    System.Array.Resize<T>(ref Items, Count * 2);
                Items[Count++] = item;
            }

            public void Push(T item) => Push(ref item);
            public void SetTop(ref T item) => Items[Count - 1] = item;

            /// <summary>
            /// Returns a ref into the array, so the popped value can be overwritten by the next
            /// push. Read it before pushing again.
            /// </summary>
            public ref T Pop() => ref Items[--Count];
            public void Clear() => Count = 0;

            /// <summary>
            /// Throws IndexOutOfRangeException when the stack is empty. Every Pop method below
            /// checks Count so that one base entry always stays.
            /// </summary>
            public ref T Top => ref Items[Count - 1];
            /// <summary>
            /// Valid only when Count is at least 2. The Pop methods compare Top with NextTop to
            /// decide whether the value really changes and a Flush is needed.
            /// </summary>
            public ref T NextTop => ref Items[Count - 2];
        }

        private static GraphicsStack<Texture> targets = new GraphicsStack<Texture>();
        private static GraphicsStack<Shader> shaders = new GraphicsStack<Shader>();
        private static GraphicsStack<BlendMode> blends = new GraphicsStack<BlendMode>();
        private static GraphicsStack<bool> clips = new GraphicsStack<bool>();
        private static GraphicsStack<RectangleI> clipRects = new GraphicsStack<RectangleI>();
        private static GraphicsStack<Matrix4x4> cameras = new GraphicsStack<Matrix4x4>();
        private static GraphicsStack<Matrix3x2> transforms = new GraphicsStack<Matrix3x2>();
        private static GraphicsStack<ParamValues> parameters = new GraphicsStack<ParamValues>();

        /// <summary>
        /// Shared per-vertex scratch quads. The four bytes select how the shader combines texture
        /// and color, as multiply, wash, veto (color only) or msdf. They are reused on every draw,
        /// so they are not safe across threads. The Pos, Tex and Col fields left in them come from
        /// the previous draw.
        /// </summary>
        private static Vertex[] mult = new Vertex[] { new Vertex(255, 0, 0, 0), new Vertex(255, 0, 0, 0), new Vertex(255, 0, 0, 0), new Vertex(255, 0, 0, 0) };
        private static Vertex[] wash = new Vertex[] { new Vertex(0, 255, 0, 0), new Vertex(0, 255, 0, 0), new Vertex(0, 255, 0, 0), new Vertex(0, 255, 0, 0) };
        private static Vertex[] veto = new Vertex[] { new Vertex(0, 0, 255, 0), new Vertex(0, 0, 255, 0), new Vertex(0, 0, 255, 0), new Vertex(0, 0, 255, 0) };
        private static Vertex[] msdf = new Vertex[] { new Vertex(0, 0, 0, 255), new Vertex(0, 0, 0, 255), new Vertex(0, 0, 0, 255), new Vertex(0, 0, 0, 255) };
        /// <summary>
        /// Multiply and wash together. DrawTexture and the byte DrawImage overloads overwrite its
        /// Mult and Wash bytes on every call.
        /// </summary>
        private static Vertex[] mw = new Vertex[] { new Vertex(255, 255, 0, 0), new Vertex(255, 255, 0, 0), new Vertex(255, 255, 0, 0), new Vertex(255, 255, 0, 0) };


        private static GraphicsPlugin plugin;
        private static Texture defaultTexture;
        private static Shader defaultShader;
        private static Mesh defaultMesh;
        private static AtlasFont defaultFont;

        private static Texture texture;
        private static Mesh mesh;
        private static PrimitiveType primitiveType;

        /// <summary>
        /// Projection for the current target. It is rebuilt only when the target changes, so a
        /// screen resize is not picked up until the next target switch.
        /// </summary>
        private static Matrix4x4 ortho;
        /// <summary>
        /// Cached copy of transforms.Top, used by every draw. Each method that changes the
        /// transform stack must keep it in sync.
        /// </summary>
        private static Matrix3x2 mat;

        public static bool Initialized { get; private set; }
        public static bool Drawing { get; private set; }

        public static Texture Target => targets.Top;
        public static Shader Shader => shaders.Top;
        public static BlendMode BlendMode => blends.Top;
        public static bool Clip => clips.Top;
        public static RectangleI ClipRect => clipRects.Top;
        public static Matrix4x4 Camera => cameras.Top;
        public static Matrix3x2 Transform => transforms.Top;

        /// <summary>
        /// Must run before any Texture, Shader or Mesh is created, because those creators call into
        /// the plugin set here.
        /// </summary>
        internal static void Init()
        {
            plugin = App.GetPlugin<GraphicsPlugin>();
            Initialized = true;

            // A 1x1 white texture, used as the default value for texture shader params.
            defaultTexture = Texture.Create(1, 1, new Color4[] { Color4.White });
            defaultShader = Shader.Create(null, null);
            defaultMesh = Mesh.Create();
        }

        public static AtlasFont CreateDefaultFont()
        {
            // Builds an MSDF atlas of the built-in font at size 40. It must be called after Init,
            // because it creates a texture.
            FontSize font = new FontSize(new Font(DefaultFontData.GetBytes(), CharSet.LatinSupplement), 40);

            AtlasPacker packer = new AtlasPacker();
            packer.AddFontMsdf(null, font, 4, 2, true, true, 1);
            // Packing can fail if the glyphs do not fit in a 4096 atlas. In that case an exception
            // is thrown and no default font is stored.
            if (!packer.Pack(4096, true))
                throw new System.Exception("Failed to pack default font.");
            Atlas atlas = packer.CreateAtlas();
            atlas.Texture.SetSmooth(true, true);
            defaultFont = atlas.GetFont(0);

            return defaultFont;
        }


        internal static Texture CreateTexture(bool renderTarget)
        {
            var tex = plugin.CreateTexture();
            tex.InitInternal(renderTarget);
            return tex;
        }

        internal static Shader CreateShader(ref string vertSource, ref string fragSource)
        {
            var shd = plugin.CreateShader();
            shd.CompileInternal(ref vertSource, ref fragSource);
            return shd;
        }

        internal static Mesh CreateMesh()
        {
            var msh = plugin.CreateMesh();
            msh.InitInternal();
            return msh;
        }

        /// <summary>
        /// Submits whatever is still batched before the backend is told drawing ended. Without
        /// this, the last batch of the frame would be lost.
        /// </summary>
        internal static void End()
        {
            Flush();

            Drawing = false;
            plugin?.EndDrawing();
        }

        /// <summary>
        /// Sends the batched mesh to the plugin using the state at the top of every stack. All
        /// state changes must call this first, so already-batched geometry keeps the state it was
        /// built under.
        /// </summary>
        private static void Flush()
        {
            // An empty batch skips the draw, so redundant Flush calls cost nothing.
            if (mesh.IndexCount <= 0)
                return;

            // Get params
            var parms = parameters.Top;
            var shd = shaders.Top;

            // Update params
            for (int i = 0; i < parms.Count; i++)
            {
                // Only changed params are uploaded. A param name the current shader does not have
                // keeps Changed set, so it is retried after a later shader switch.
                if (parms.Vals[i].Changed)
                {
                    int paramIndex = shaders.Top.ParamIndex(parms.Names[i]);
                    if (paramIndex >= 0)
                    {
                        shaders.Top.SetParam(paramIndex, ref parms.Vals[i].Value);
                        parms.Vals[i].Changed = false;
                    }
                }
            }

            // Set builtin params
            ShaderParamValue val = new ShaderParamValue();
            val.Type = ShaderParamType.Texture;
            val.ValueTexture = texture;
            shaders.Top.SetParam("Texture", ref val);

            val.Type = ShaderParamType.Mat4;
            // The camera is applied before the orthographic projection under the multiplication
            // order used here.
            val.ValueMatrix4x4 = cameras.Top * ortho;
            shaders.Top.SetParam("Matrix", ref val);

            // Draw
            RectangleI clipRect = clips.Top ? clipRects.Top : RectangleI.Empty;
            plugin.Draw(targets.Top, shd, mesh, primitiveType, blends.Top, ref clipRect);
            // Only the shared batch mesh is cleared after drawing. A user mesh passed to DrawMesh
            // keeps its data so it can be drawn again.
            if (mesh == defaultMesh)
                mesh.Clear();

        }

        #region Params

        private struct ParamValue
        {
            public bool Changed;
            public ShaderParamValue Value;
        }

        /// <summary>
        /// Param set for one level of the params stack. Names and Vals are parallel arrays with
        /// matching indices, and the first Count entries are valid.
        /// </summary>
        private class ParamValues
        {
            public int Count;
            public string[] Names = new string[4];
            public ParamValue[] Vals = new ParamValue[4];

            public void MarkAllChanged()
            {
                for (int i = 0; i < Count; i++)
                    Vals[i].Changed = true;
            }

            /// <summary>
            /// Adds the name if it is missing. The value is marked changed and its type is
            /// overwritten, so the caller must assign the matching value field. Lookup is a linear
            /// search by string equality.
            /// </summary>
            public ref ShaderParamValue ChangeValue(ref string name, ShaderParamType type)
            {
                int index = System.Array.IndexOf(Names, name, 0, Count);
                if (index == -1)
                {
                    index = Count++;
                    // Growth happens after Count was incremented, so index + 1 equals the new
                    // Count.
                    SetCapacity(index + 1);
                    Names[index] = name;
                }

                Vals[index].Changed = true;
                Vals[index].Value.Type = type;
                return ref Vals[index].Value;
            }

            public void Clear()
            {
                Count = 0;
            }

            /// <summary>
            /// Copies only the used entries of other into this instance. ShaderParamValue is a
            /// struct, so the values are copied, but texture references stay shared.
            /// </summary>
            public void Copy(ParamValues other)
            {
                if (Names.Length < other.Names.Length)
                    SetCapacity(other.Names.Length);

                System.Array.Copy(other.Names, Names, other.Count);
                System.Array.Copy(other.Vals, Vals, other.Count);
                Count = other.Count;
            }


            /// <summary>
            /// Doubles from the current length until cap fits. For example, with length 4 and cap
            /// 9, the size goes 4 to 8 to 16.
            /// </summary>
            private void SetCapacity(int cap)
            {
                if (Names.Length < cap)
                {
                    int c = Names.Length;
                    // Doubling never ends if the length is 0. The arrays start at 4, and Copy and
                    // Resize never shrink them.
                    while (c < cap)
                        c *= 2;
                    System.Array.Resize(ref Names, c);
                    System.Array.Resize(ref Vals, c);
                }
            }

            /// <summary>
            /// Adds a default entry for each shader param not yet known. Existing values are kept,
            /// so values set under an earlier shader carry over when the shader is switched.
            /// </summary>
            public void InitShader(Shader shader)
            {
                for (int i = 0; i < shader.ParamCount; i++)
                {
                    string name = shader.ParamName(i);
                    if (System.Array.IndexOf(Names, name, 0, Count) == -1)
                    {
                        SetCapacity(Count + 1);
                        Names[Count] = name;

                        ref var val = ref Vals[Count].Value;
                        val.Type = shader.ParamType(i);

                        // A param type not listed here keeps whatever value the reused slot held.
                        switch (val.Type)
                        {
                            case ShaderParamType.Float:
                                val.ValueFloat = 0;
                                break;
                            case ShaderParamType.Vec2:
                                val.ValueVector2 = Vector2.Zero;
                                break;
                            case ShaderParamType.Vec3:
                                val.ValueVector3 = Vector3.Zero;
                                break;
                            case ShaderParamType.Vec4:
                                val.ValueVector4 = Vector4.Zero;
                                break;
                            case ShaderParamType.Mat3x2:
                                val.ValueMatrix3x2 = Matrix3x2.Identity;
                                break;
                            case ShaderParamType.Mat4:
                                val.ValueMatrix4x4 = Matrix4x4.Identity;
                                break;
                            case ShaderParamType.Texture:
                                val.ValueTexture = defaultTexture;
                                // Texture params start as the 1x1 white texture, not null, so
                                // sampling an unset texture yields white.
                                break;                           
                        }

                        Count++;
                    }
                }
            }
        }

        /// <summary>
        /// Flushes first so geometry already batched is drawn with the old value. Without the
        /// flush, the new value would apply retroactively to it.
        /// </summary>
        private static ref ShaderParamValue ChangeParam(ref string name, ShaderParamType type)
        {
            Flush();
            return ref parameters.Top.ChangeValue(ref name, type);
        }

        public static void SetParamFloat(string name, float value) => ChangeParam(ref name, ShaderParamType.Float).ValueFloat = value;
        public static void SetParamVector2(string name, Vector2 value) => ChangeParam(ref name, ShaderParamType.Vec2).ValueVector2 = value;
        public static void SetParamVector3(string name, Vector3 value) => ChangeParam(ref name, ShaderParamType.Vec3).ValueVector3 = value;
        public static void SetParamVector3(string name, ref Vector3 value) => ChangeParam(ref name, ShaderParamType.Vec3).ValueVector3 = value;
        public static void SetParamVector4(string name, ref Vector4 value) => ChangeParam(ref name, ShaderParamType.Vec4).ValueVector4 = value;
        public static void SetParamVector4(string name, Vector4 value) => ChangeParam(ref name, ShaderParamType.Vec4).ValueVector4 = value;
        public static void SetParamColor4(string name, Color4 value)
        {
            // Converts 0–255 channels to the 0–1 range. For example, a value of 128 becomes about
            // 0.502.
            Vector4 color = new Vector4(value.R / 255f, value.G / 255f, value.B / 255f, value.A / 255f);
            ChangeParam(ref name, ShaderParamType.Vec4).ValueVector4 = color;
        }
        public static void SetParamMatrix3x2(string name, Matrix3x2 value) => ChangeParam(ref name, ShaderParamType.Mat3x2).ValueMatrix3x2 = value;
        public static void SetParamMatrix3x2(string name, ref Matrix3x2 value) => ChangeParam(ref name, ShaderParamType.Mat3x2).ValueMatrix3x2 = value;
        public static void SetParamMatrix4x4(string name, Matrix4x4 value) => ChangeParam(ref name, ShaderParamType.Mat4).ValueMatrix4x4 = value;
        public static void SetParamMatrix4x4(string name, ref Matrix4x4 value) => ChangeParam(ref name, ShaderParamType.Mat4).ValueMatrix4x4 = value;
        public static void SetParamTexture(string name, Texture value) => ChangeParam(ref name, ShaderParamType.Texture).ValueTexture = value;

        #endregion

        #region States

        /// <summary>
        /// A change of texture, mesh or primitive type breaks the batch. Keeping draws with the
        /// same atlas texture together avoids extra draw calls.
        /// </summary>
        private static void SetTexMesh(Texture tex, Mesh m, PrimitiveType type)
        {
            if (texture != tex || mesh != m || primitiveType != type)
            {
                Flush();
                texture = tex;
                mesh = m;
                primitiveType = type;
            }
        }

        /// <summary>
        /// Untextured draws (lines, shapes, points) go into the shared mesh but keep the current
        /// texture. That means an untextured draw after a textured one does not force a flush.
        /// </summary>
        private static void SetVetoMode(PrimitiveType type)
        {
            if (mesh != defaultMesh || primitiveType != type)
            {
                Flush();
                mesh = defaultMesh;
                primitiveType = type;
            }
        }

        /// <summary>
        /// Maps the top-left origin to pixel units, with y pointing down, for the target size or
        /// the screen size when the target is null.
        /// </summary>
        private static void SetProj(Texture target)
        {
            if (target != null)
                ortho = Matrix4x4.CreateOrthographic(0, target.Width, target.Height, 0, -1, 1);
            else
                ortho = Matrix4x4.CreateOrthographic(0, Screen.Width, Screen.Height, 0, -1, 1);
        }

        /// <summary>
        /// Pushes a copy of the current Target to be used. Drawing with Graphics will now target that pushed target.
        /// </summary>
        public static void PushTarget() => targets.Push(ref targets.Top);

        /// <summary>
        /// Pushes a target to be used. Drawing with Graphics will now target that pushed target.
        /// Params can be used on a target exactly the same as a shader, using the builtin param 'Texture'.
        /// A target can be used whenever a Texture is needed - for both Graphics or inside Shaders.
        /// </summary>
        /// <param name="target">Target to push, must be a rendertarget, see Texture.Create(true, w, h).</param>
        public static void PushTarget(Texture target)
        {
            if (target != targets.Top)
            {
                Flush();
                SetProj(target);
            }
            targets.Push(ref target);
        }

        /// <summary>
        /// Pops the current target, returning Graphics back to the last pushed target. The last target cannot be popped.
        /// </summary>
        public static void PopTarget()
        {
            if (targets.Count <= 1) throw new System.Exception("No targets to pop.");
            if (targets.Top != targets.NextTop)
            {
                Flush();
                SetProj(targets.NextTop);
            }
            targets.Pop();
        }

        /// <summary>
        /// Pushes a copy of the current Shader to be used. Drawing with Graphics will now use that pushed shader.
        /// </summary>
        public static void PushShader() => shaders.Push(shaders.Top);

        /// <summary>
        /// Pushes a shader to be used. Drawing with Graphics will now use that pushed shader.
        /// </summary>
        /// <param name="shader">The shader to use.</param>
        public static void PushShader(Shader shader)
        {
            if (shaders.Top != shader)
            {
                Flush();
                shaders.Push(shader);
                shader.MakeCurrentInternal();
                InvalidateShaderParams();
            }
            else
                shaders.Push(shader);
        }

        /// <summary>
        /// Pops the current shader. Drawing will revert to using the last pushed shader. The last shader
        /// cannot be popped.
        /// </summary>
        public static void PopShader()
        {
            if (shaders.Count <= 1) throw new System.Exception("No shaders to pop.");
            if (shaders.Top != shaders.NextTop)
            {
                Flush();
                shaders.Pop();
                shaders.Top.MakeCurrentInternal();
                InvalidateShaderParams();
            }
            else
                shaders.Pop();
        }

        /// <summary>
        /// Pushes a copy of the current Blend mode to be used. Drawing with Graphics will now use that pushed blend mode.
        /// </summary>
        public static void PushBlendMode() => blends.Push(ref blends.Top);

        /// <summary>
        /// Pushes a blend to be used. Drawing with Graphics will now use that pushed blend mode.
        /// </summary>
        /// <param name="blend">The blend mode to use.</param>
        public static void PushBlendMode(BlendMode blend)
        {
            if (blend != blends.Top) Flush();
            blends.Push(ref blend);
        }

        /// <summary>
        /// Pops the current blend mode. Drawing will revert to using the last pushed blend mode. The last blend mode
        /// cannot be popped.
        /// </summary>
        public static void PopBlendMode()
        {
            if (blends.Count <= 1) throw new System.Exception("No blend modes to pop.");
            if (blends.Top != blends.NextTop) Flush();
            blends.Pop();
        }

        /// <summary>
        /// Pushes a copy of the current Clip state. Drawing with Graphics within this pushed state will now apply clipping based on the current clip rect.
        /// </summary>
        public static void PushClip() => clips.Push(clips.Top);

        /// <summary>
        /// Pushes whether or not to clip drawing. If clip = true, drawing outside the current cliprect will be invisible.
        /// </summary>
        /// <param name="clip">Whether to clip.</param>
        public static void PushClip(bool clip)
        {
            if (clip != clips.Top) Flush();
            clips.Push(clip);
        }

        /// <summary>
        /// Pops the current clip mode. The last clip mode cannot be popped.
        /// </summary>
        public static void PopClip()
        {
            if (clips.Count <= 1) throw new System.Exception("No clip state to pop.");
            if (clips.Top != clips.NextTop) Flush();
            clips.Pop();
        }

        public static void SetClipRect(RectangleI rect) => SetClipRect(ref rect);

        /// <summary>
        /// Pushes a copy of the current cliprect to be used. Drawing with Graphics within the pushed cliprect will now be clipped.
        /// </summary>
        public static void PushClipRect() => clipRects.Push(ref clipRects.Top);

        /// <summary>
        /// Pushes a cliprect to be used. Drawing with Graphics within the pushed cliprect will now be clipped.
        /// </summary>
        /// <param name="rect">To clip to.</param>
        public static void PushClipRect(ref RectangleI rect)
        {
            if (!rect.Equals(ref clipRects.Top)) Flush();
            clipRects.Push(ref rect);
        }

        public static void PushClipRect(RectangleI rect) => PushClipRect(ref rect);


        /// <summary>
        /// Pops the current clip rect, returning Graphics back to the last pushed cliprect. The last cliprect cannot be popped.
        /// If clipping is not enabled, clip rects will be ignored.
        /// </summary>
        public static void PopClipRect()
        {
            if (clipRects.Count <= 1) throw new System.Exception("No clip rects to pop.");
            if (clipRects.Top != clipRects.NextTop) Flush();
            clipRects.Pop();
        }

        public static void SetCamera(Matrix4x4 camera) => SetCamera(ref camera);

        /// <summary>
        /// Pushes a copy of the current camera to be used. Drawing with Graphics within this pushed camera will now be transformed.
        /// </summary>
        public static void PushCamera() => cameras.Push(ref cameras.Top);

        /// <summary>
        /// Pushes a camera matrix to be used. Drawing with Graphics within the pushed camera matrix will now be transformed.
        /// </summary>
        /// <param name="camera">Camera matrix.</param>
        public static void PushCamera(ref Matrix4x4 camera)
        {
            if (!camera.Equals(ref cameras.Top)) Flush();
            cameras.Push(ref camera);
        }

        public static void PushCamera(Matrix4x4 camera) => PushCamera(ref camera);


        /// <summary>
        /// Pops the current camera matrix.
        /// </summary>
        public static void PopCamera()
        {
            if (cameras.Count <= 1) throw new System.Exception("No cameras to pop.");
            if (cameras.Top != cameras.NextTop) Flush();
            cameras.Pop();
        }

        public static void SetTransform(Matrix3x2 transform)
        {
            SetTransform(ref transform);
            mat = transform;
        }

        /// <summary>
        /// Pushes a copy of the current transformation matrix to be used. Drawing with Graphics within this pushed matrix will now be transformed.
        /// </summary>
        public static void PushTransform() => transforms.Push(ref transforms.Top);

        /// <summary>
        /// Pushes a transformation matrix to be used. Drawing with Graphics within the pushed transformation matrix will now be transformed.
        /// </summary>
        /// <param name="transform">Transformation matrix.</param>
        public static void PushTransform(ref Matrix3x2 transform)
        {
            mat = transform * mat;
            transforms.Push(ref mat);
        }

        public static void PushTransform(Matrix3x2 transform) => PushTransform(ref transform);


        /// <summary>
        /// Pops the current transformation matrix.
        /// </summary>
        public static void PopTransform()
        {
            if (transforms.Count <= 1) throw new System.Exception("No transforms to pop.");
            transforms.Pop();
            mat = transforms.Top;
        }

        #endregion

        /// <summary>
        /// PopState calls this after PopShader, whose param reset went to the level popped here,
        /// not the one below. MarkAllChanged makes the restored values upload again at the next
        /// flush.
        /// </summary>
        public static void PopParams()
        {
            if (parameters.Count <= 1)
                throw new System.Exception("No params to pop.");
            Flush();
            parameters.Pop();
            parameters.Top.MarkAllChanged();
        }

        /// <summary>
        /// Pushes a copy of the entire rendering state. This push the current target, 
        /// shader, blend mode, cliprect, camera matrix, paramaters and transform matrix.
        /// Use <see cref="PopState"/> to restore.
        /// </summary>
        public static void PushState()
        {
            PushTarget();
            PushShader();
            PushBlendMode();
            PushClip();
            PushClipRect();
            PushCamera();
            PushParams();
            PushTransform();
        }

        /// <summary>
        /// Pops the rendering state, restoring the target, 
        /// shader, blend mode, cliprect, camera matrix, paramaters and transform matrix.
        /// </summary>
        public static void PopState()
        {
            PopTarget();
            PopShader();
            PopBlendMode();
            PopClip();
            PopClipRect();
            PopCamera();
            PopParams();
            PopTransform();
        }

        /// <summary>
        /// Updates the current transformation matrix with a translation added.
        /// </summary>
        /// <param name="amount">Translation to add.</param>
        public static void Translate(Vector2 amount)
        {
            // Right-multiplying puts the new translation under the existing transform, in the
            // order that the Matrix3x2 multiplication used here defines.
            ref Matrix3x2 m = ref transforms.Top; // mutate the value on top instead of replacing
            m = m * Matrix3x2.Translation(amount);
            // Keeps the cached mat in step with the mutated top.
            transforms.Top.CopyTo(out mat);
        }

        /// <summary>
        /// Updates the current transformation matrix with a scale added.
        /// </summary>
        /// <param name="amount">Scale to add.</param>
        public static void Scale(Vector2 amount)
        {
            ref Matrix3x2 m = ref transforms.Top; // mutate the value on top instead of replacing
            m = m * Matrix3x2.Scale(amount);
            transforms.Top.CopyTo(out mat);
        }

        /// <summary>
        /// Updates the current transformation matrix with a rotation applied.
        /// </summary>
        /// <param name="amount">Rotation to apply.</param>
        public static void Rotate(float amount)
        {
            ref Matrix3x2 m = ref transforms.Top; // mutate the value on top instead of replacing
            m = m * Matrix3x2.Rotation(amount);
            transforms.Top.CopyTo(out mat);
        }

        /// <summary>
        /// Called after the top shader changes. It fills in defaults for new param names and forces
        /// every value to upload again, because the newly current program holds none of them.
        /// </summary>
        private static void InvalidateShaderParams()
        {
            parameters.Top.InitShader(shaders.Top);
            parameters.Top.MarkAllChanged();
        }

        /// <summary>
        /// Clears the current target to the specified color.
        /// </summary>
        /// <param name="color">Color to fill with.</param>
        public static void Clear(Color4 color)
        {
            // Flushes first so pending geometry is drawn before the clear, instead of being wiped
            // out by it.
            Flush();
            plugin.Clear(targets.Top, color);
        }

        /// <summary>
        /// Draws a mesh with the specified texture and primitive type.
        /// </summary>
        /// <param name="mesh">Mesh to draw.</param>
        public static void DrawMesh(Texture texture, Mesh mesh, PrimitiveType primitiveType)
        {
            SetTexMesh(texture, mesh, primitiveType);
            Flush();
            // The user mesh is not cleared, so it must not stay current for the next flush.
            Graphics.mesh = defaultMesh;
        }

        /// <summary>
        /// Draws a texture within the provided rectangle.
        /// Be careful if you are drawing straight to a screen or target, you may end up with some odd texture flipping.
        /// </summary>
        /// <param name="texture">Texture to draw.</param>
        /// <param name="rect">Target rect.</param>
        /// <param name="color">Color.</param>
        private static void DrawTexture(Texture texture, ref Rectangle rect, Color4 color, byte mult, byte wash)
        {
            // A null texture is silently ignored, and no quad is added.
            if (texture == null) return;

            SetTexMesh(texture, defaultMesh, PrimitiveType.Triangles);
            mw[0].Pos = mat.TransformPoint(rect.TopLeft);
            mw[1].Pos = mat.TransformPoint(rect.TopRight);
            mw[2].Pos = mat.TransformPoint(rect.BottomRight);
            mw[3].Pos = mat.TransformPoint(rect.BottomLeft);
            // Render targets are stored with flipped v, so the vertical texture coordinates are
            // swapped to draw them upright.
            if (texture.RenderTarget)
            {
                // Handle the fact the texture is rendered upsidedown during target drawing.
                mw[0].Tex = new Vector2(0, 1); // TL
                mw[1].Tex = new Vector2(1, 1); // TR
                mw[2].Tex = new Vector2(1, 0); // BR
                mw[3].Tex = new Vector2(0, 0); // BL
            }
            else
            {
                mw[0].Tex = new Vector2(0, 0); // TL
                mw[1].Tex = new Vector2(1, 0); // TR
                mw[2].Tex = new Vector2(1, 1); // BR
                mw[3].Tex = new Vector2(0, 1); // BL
            }
            mw[0].Col = mw[1].Col = mw[2].Col = mw[3].Col = color;
            mw[0].Mult = mw[1].Mult = mw[2].Mult = mw[3].Mult = mult;
            mw[0].Wash = mw[1].Wash = mw[2].Wash = mw[3].Wash = wash;

            mesh.AddQuad(mw);
        }

        // Texture with multiply
        public static void DrawTextureMult(Texture texture, ref Rectangle rect, Color4 color) => DrawTexture(texture, ref rect, color, 255, 0);
        public static void DrawTextureMult(Texture texture, Rectangle rect, Color4 color) => DrawTexture(texture, ref rect, color, 255, 0);
        public static void DrawTextureMult(Texture texture, Vector2 pos, Color4 color)
        {
            // Sizes the rect from the texture, so texture must not be null here, even though
            // DrawTexture would accept null.
            Rectangle rect = new Rectangle(pos.X, pos.Y, texture.Width, texture.Height);
            DrawTexture(texture, ref rect, color, 255, 0);
        }

        // Texture with wash
        public static void DrawTextureWash(Texture texture, ref Rectangle rect, Color4 color) => DrawTexture(texture, ref rect, color, 0, 255);
        public static void DrawTextureWash(Texture texture, Rectangle rect, Color4 color) => DrawTexture(texture, ref rect, color, 0, 255);
        public static void DrawTextureWash(Texture texture, Vector2 pos, Color4 color)
        {
            Rectangle rect = new Rectangle(pos.X, pos.Y, texture.Width, texture.Height);
            DrawTexture(texture, ref rect, color, 0, 255);
        }


        // Image
        private static void DrawImage(SubTexture img, Vector2 pos, Color4 color, Vertex[] quad)
        {
            if (img == null || img.Texture == null)
                return;
            SetTexMesh(img.Texture, defaultMesh, PrimitiveType.Triangles);

            // The offset places the trimmed region where it sat in the untrimmed image.
            pos.X += img.OffsetX;
            pos.Y += img.OffsetY;

            quad[0].Pos = mat.TransformPoint(pos); //TL
            quad[1].Pos = mat.TransformPoint(pos.X + img.TrimW, pos.Y); //TR
            quad[2].Pos = mat.TransformPoint(pos.X + img.TrimW, pos.Y + img.TrimH); //BR
            quad[3].Pos = mat.TransformPoint(pos.X, pos.Y + img.TrimH); //BL

            quad[0].Tex = img.quad.A;
            quad[1].Tex = img.quad.B;
            quad[2].Tex = img.quad.C;
            quad[3].Tex = img.quad.D;

            quad[0].Col = quad[1].Col = quad[2].Col = quad[3].Col = color;

            mesh.AddQuad(quad);
        }

        private static void DrawImage(SubTexture img, ref Rectangle rect, Color4 color, Vertex[] quad)
        {
            if (img == null || img.Texture == null)
                return;

            SetTexMesh(img.Texture, defaultMesh, PrimitiveType.Triangles);

            // Scales from the full, untrimmed size to the rect. For example, a 32-wide image drawn
            // into a 64-wide rect gives ratioW 2, so an OffsetX of 3 shifts the quad by 6.
            var ratioW = rect.W / img.Width;
            var ratioH = rect.H / img.Height;
            var x = rect.X + img.OffsetX * ratioW;
            var y = rect.Y + img.OffsetY * ratioH;

            quad[0].Pos = mat.TransformPoint(x, y); //TL
            quad[1].Pos = mat.TransformPoint(x + img.TrimW * ratioW, y); //TR
            quad[2].Pos = mat.TransformPoint(x + img.TrimW * ratioW, y + img.TrimH * ratioH); //BR
            quad[3].Pos = mat.TransformPoint(x, y + img.TrimH * ratioH); //BL

            quad[0].Tex = img.quad.A;
            quad[1].Tex = img.quad.B;
            quad[2].Tex = img.quad.C;
            quad[3].Tex = img.quad.D;

            quad[0].Col = quad[1].Col = quad[2].Col = quad[3].Col = color;

            mesh.AddQuad(quad);
        }

        // Image with multiply and wash
        public static void DrawImage(SubTexture img, ref Rectangle rect, Color4 color, byte mult, byte wash)
        {
            mw[0].Mult = mw[1].Mult = mw[2].Mult = mw[3].Mult = mult;
            mw[0].Wash = mw[1].Wash = mw[2].Wash = mw[3].Wash = wash;
            DrawImage(img, ref rect, color, mw);
        }
        public static void DrawImage(SubTexture img, Rectangle rect, Color4 color, byte mult, byte wash)
        {
            mw[0].Mult = mw[1].Mult = mw[2].Mult = mw[3].Mult = mult;
            mw[0].Wash = mw[1].Wash = mw[2].Wash = mw[3].Wash = wash;
            DrawImage(img, ref rect, color, mw);
        }
        public static void DrawImage(SubTexture img, Vector2 pos, Color4 color, byte mult, byte wash)
        {
            mw[0].Mult = mw[1].Mult = mw[2].Mult = mw[3].Mult = mult;
            mw[0].Wash = mw[1].Wash = mw[2].Wash = mw[3].Wash = wash;
            DrawImage(img, pos, color, mw);
        }

        // Image with multiply
        public static void DrawImageMult(SubTexture img, ref Rectangle rect, Color4 color) => DrawImage(img, ref rect, color, mult);
        public static void DrawImageMult(SubTexture img, Rectangle rect, Color4 color) => DrawImage(img, ref rect, color, mult);
        public static void DrawImageMult(SubTexture img, Vector2 pos, Color4 color) => DrawImage(img, pos, color, mult);

        // Image with wash
        public static void DrawImageWash(SubTexture img, ref Rectangle rect, Color4 color) => DrawImage(img, ref rect, color, wash);
        public static void DrawImageWash(SubTexture img, Rectangle rect, Color4 color) => DrawImage(img, ref rect, color, wash);
        public static void DrawImageWash(SubTexture img, Vector2 pos, Color4 color) => DrawImage(img, pos, color, wash);

        // Image with msdf
        public static void DrawImageMsdf(SubTexture img, ref Rectangle rect, Color4 color) => DrawImage(img, ref rect, color, msdf);
        public static void DrawImageMsdf(SubTexture img, Rectangle rect, Color4 color) => DrawImage(img, ref rect, color, msdf);
        public static void DrawImageMsdf(SubTexture img, Vector2 pos, Color4 color) => DrawImage(img, pos, color, msdf);

        // Glyph
        public static void DrawGlyph(AtlasGlyph g, float size, Vector2 pos, Color4 color)
        {
            SetTexMesh(g.Texture, defaultMesh, PrimitiveType.Triangles);

            // Scales from the atlas font size. For example, a font built at 40 drawn at size 20
            // gives a ratio of 0.5.
            float ratio = size / g.Font.Size;
            Rectangle glyphRect = new Rectangle(
                pos.X + g.OffsetX * ratio,
                pos.Y + g.OffsetY * ratio,
                g.TrimW * ratio,
                g.TrimH * ratio
            );
            // The scratch quad is chosen by font type. Because the arrays are shared, the color
            // written here stays in them for later draws.
            Vertex[] quad = g.Font.FontType == FontType.Msdf ? msdf : mult;

            quad[0].Pos = mat.TransformPoint(glyphRect.TopLeft);
            quad[1].Pos = mat.TransformPoint(glyphRect.TopRight);
            quad[2].Pos = mat.TransformPoint(glyphRect.BottomRight);
            quad[3].Pos = mat.TransformPoint(glyphRect.BottomLeft);

            quad[0].Tex = g.quad.A;
            quad[1].Tex = g.quad.B;
            quad[2].Tex = g.quad.C;
            quad[3].Tex = g.quad.D;

            quad[0].Col = quad[1].Col = quad[2].Col = quad[3].Col = color;

            mesh.AddQuad(quad);
        }

        // Glyph with msdf
        public static void DrawGlyphMsdf(AtlasGlyph g, float size, Vector2 pos, Color4 color)
        {
            SetTexMesh(g.Texture, defaultMesh, PrimitiveType.Triangles);

            float ratio = size / g.Font.Size;
            Rectangle glyphRect = new Rectangle(
                pos.X + g.OffsetX * ratio,
                pos.Y + g.OffsetY * ratio,
                g.TrimW * ratio,
                g.TrimH * ratio
            );

            msdf[0].Pos = mat.TransformPoint(glyphRect.TopLeft);
            msdf[1].Pos = mat.TransformPoint(glyphRect.TopRight);
            msdf[2].Pos = mat.TransformPoint(glyphRect.BottomRight);
            msdf[3].Pos = mat.TransformPoint(glyphRect.BottomLeft);

            msdf[0].Tex = g.quad.A;
            msdf[1].Tex = g.quad.B;
            msdf[2].Tex = g.quad.C;
            msdf[3].Tex = g.quad.D;

            msdf[0].Col = msdf[1].Col = msdf[2].Col = msdf[3].Col = color;

            mesh.AddQuad(msdf);
        }

        public static void DrawText(AtlasFont font, float size, Vector2 pos, Color4 color, ref string text)
        {
            if (font == null)
                font = defaultFont;

            if (font == null)
                throw new System.Exception("Font is null, and no default font has been specified.");

            // All glyphs must come from this one atlas texture, since the texture is set only once
            // for the whole string.
            SetTexMesh(font.Atlas.Texture, defaultMesh, PrimitiveType.Triangles);

            var ratio = size / font.Size;
            var quad = font.FontType == FontType.Msdf ? msdf : mult;
            quad[0].Col = quad[1].Col = quad[2].Col = quad[3].Col = color;
            Vector2 pen = pos;
            AtlasGlyph prevGlyph = null;

            for (int i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                if (ch == '\n')
                {
                    pen.X = pos.X;
                    // Line height is ascent minus descent plus line gap, with descent typically
                    // negative. Kerning state resets at each newline.
                    pen.Y += (font.Ascent - font.Descent + font.LineGap) * ratio;
                    prevGlyph = null;
                }
                else
                {
                    AtlasGlyph glyph = font.GetGlyph(ch);
                    if (glyph != null)
                    {
                        if (prevGlyph != null)
                            pen.X += font.GetKerning(prevGlyph.Char, ch) * ratio;
                        // Zero-width glyphs such as spaces still advance the pen but emit no quad.
                        if (glyph.Width > 0)
                        {
                            float left = pen.X + glyph.OffsetX * ratio;
                            float top = pen.Y + glyph.OffsetY * ratio;
                            float right = left + glyph.TrimW * ratio;
                            float bottom = top + glyph.TrimH * ratio;
                            quad[0].Pos = mat.TransformPoint(left, top);
                            quad[1].Pos = mat.TransformPoint(right, top);
                            quad[2].Pos = mat.TransformPoint(right, bottom);
                            quad[3].Pos = mat.TransformPoint(left, bottom);
                            quad[0].Tex = glyph.quad.A;
                            quad[1].Tex = glyph.quad.B;
                            quad[2].Tex = glyph.quad.C;
                            quad[3].Tex = glyph.quad.D;
                            mesh.AddQuad(quad);
                        }
                        pen.X += glyph.Advance * ratio;
                    }
                    prevGlyph = glyph;
                }
            }
        }
        public static void DrawText(AtlasFont font, float size, Vector2 pos, Color4 color, string text) => DrawText(font, size, pos, color, ref text);
        /// <summary>
        /// font must not be null here, because its Size is read before DrawText can fall back to
        /// the default font.
        /// </summary>
        public static void DrawText(AtlasFont font, Vector2 pos, Color4 color, string text) => DrawText(font, font.Size, pos, color, ref text);


        // Lines (0 thickness)
        public static void DrawLine(Vector2 a, Vector2 b, Color4 color)
        {
            SetVetoMode(PrimitiveType.Lines);

            // Indices are taken from the current vertex count before the vertices are appended, so
            // they point at the two vertices added below.
            var v = mesh.VertexCount;
            mesh.AddIndices(v, v + 1);

            veto[0].Pos = mat.TransformPoint(a);
            veto[1].Pos = mat.TransformPoint(b);
            veto[0].Col = veto[1].Col = color;

            mesh.AddVertices(veto, 2);
        }

        public static void DrawBezierLine(Vector2 a, Vector2 b, Vector2 c, int segments, Color4 color)
        {
            SetVetoMode(PrimitiveType.Lines);

            veto[0].Col = color;
            float f = segments;
            // Each segment emits its start vertex. The index after it refers to the next vertex
            // added, either the following sample or the final endpoint added after the loop. This
            // gives segments line pairs over segments + 1 vertices.
            for (int i = 0; i < segments; i++)
            {
                mesh.AddIndex(mesh.VertexCount);
                veto[0].Pos = mat.TransformPoint(Vector2.Bezier(a, b, c, i / f));
                mesh.AddVertex(ref veto[0]);
                mesh.AddIndex(mesh.VertexCount);
            }
            veto[0].Pos = mat.TransformPoint(c);
            mesh.AddVertex(ref veto[0]);
        }

        public static void DrawBezierLine(Vector2 a, Vector2 b, Vector2 c, Vector2 d, int segments, Color4 color)
        {
            SetVetoMode(PrimitiveType.Lines);

            veto[0].Col = color;
            float f = segments;
            for (int i = 0; i < segments; i++)
            {
                mesh.AddIndex(mesh.VertexCount);
                veto[0].Pos = mat.TransformPoint(Vector2.Bezier(a, b, c, d, i / f));
                mesh.AddVertex(ref veto[0]);
                mesh.AddIndex(mesh.VertexCount);
            }
            veto[0].Pos = mat.TransformPoint(d);
            mesh.AddVertex(ref veto[0]);
        }

        public static void DrawQuad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color4 color)
        {
            SetVetoMode(PrimitiveType.Triangles);

            veto[0].Pos = mat.TransformPoint(a);
            veto[1].Pos = mat.TransformPoint(b);
            veto[2].Pos = mat.TransformPoint(c);
            veto[3].Pos = mat.TransformPoint(d);
            veto[0].Col = veto[1].Col = veto[2].Col = veto[3].Col = color;

            mesh.AddQuad(veto);
        }

        public static void DrawQuadLine(Vector2 a, Vector2 b, float thickness, Color4 color)
        {
            // The offset is perpendicular to the line with half the thickness, so the quad is
            // centered on the segment. A zero-length line gives a degenerate normal.
            Vector2 norm = Vector2.Normalize(Vector2.TurnLeft(b - a), thickness * 0.5f);
            DrawQuad(a + norm, b + norm, b - norm, a - norm, color);
        }

        public static void DrawRect(ref Rectangle rect, Color4 color) => DrawQuad(rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft, color);
        public static void DrawRect(Rectangle rect, Color4 color) => DrawRect(ref rect, color);
        public static void DrawRect(float x, float y, float w, float h, Color4 color) => DrawQuad(new Vector2(x, y), new Vector2(x + w, y), new Vector2(x + w, y + h), new Vector2(x, y + h), color);

        public static void DrawRectOutline(ref Rectangle rect, Color4 color)
        {
            SetVetoMode(PrimitiveType.Lines);

            var v = mesh.VertexCount;
            mesh.AddIndices(v, v + 1);
            mesh.AddIndices(v + 1, v + 2);
            mesh.AddIndices(v + 2, v + 3);
            mesh.AddIndices(v + 3, v);

            veto[0].Pos = mat.TransformPoint(rect.TopLeft);
            veto[1].Pos = mat.TransformPoint(rect.TopRight);
            veto[2].Pos = mat.TransformPoint(rect.BottomRight);
            veto[3].Pos = mat.TransformPoint(rect.BottomLeft);
            veto[0].Col = veto[1].Col = veto[2].Col = veto[3].Col = color;

            mesh.AddVertices(veto, 4);
        }
        public static void DrawRectOutline(Rectangle rect, Color4 color) => DrawRectOutline(ref rect, color);

        public static void DrawQuadRect(ref Rectangle rect, float thickness, Color4 color)
        {
            DrawQuadLine(rect.TopLeft, rect.TopRight, thickness, color);
            DrawQuadLine(rect.TopRight, rect.BottomRight, thickness, color);
            DrawQuadLine(rect.BottomRight, rect.BottomLeft, thickness, color);
            DrawQuadLine(rect.BottomLeft, rect.TopLeft, thickness, color);
        }
        public static void DrawQuadRect(Rectangle rect, float thickness, Color4 color) => DrawQuadRect(ref rect, thickness, color);

        public static void DrawCircle(Vector2 pos, float radius, Color4 color, int segments)
        {
            if (segments <= 0) return;

            SetVetoMode(PrimitiveType.Triangles);

            // Triangle fan built from a center vertex and segments + 1 rim vertices. The first rim
            // vertex at angle 0 repeats at 2π, which closes the circle.
            int center = mesh.VertexCount;
            int a = center + 1;
            int b = center + 2;
            veto[0].Pos = mat.TransformPoint(pos);
            veto[0].Col = color;
            mesh.AddVertex(ref veto[0]);
            veto[0].Pos = mat.TransformPoint(pos.X + radius, pos.Y);
            mesh.AddVertex(ref veto[0]);
            float f = segments;
            for (int i = 1; i <= segments; i++)
            {
                // MathF.Tau is 2π. For example, with 4 segments, the angles are π/2, π, 3π/2 and
                // 2π.
                var ang = (i / f) * System.MathF.Tau;
                veto[0].Pos = mat.TransformPoint(pos.X + Calc.Cos(ang) * radius, pos.Y + Calc.Sin(ang) * radius);
                mesh.AddVertex(ref veto[0]);
                mesh.AddIndices(center, a++, b++);
            }
        }

        public static void DrawCircleOutline(Vector2 pos, float radius, Color4 color, int segments)
        {
            if (segments <= 0) return;

            SetVetoMode(PrimitiveType.Lines);

            // The first vertex is the rim point at angle 0, which the last line closes on.
            int a = mesh.VertexCount;
            int b = a + 1;
            veto[0].Pos = mat.TransformPoint(pos.X + radius, pos.Y);
            veto[0].Col = color;
            mesh.AddVertex(ref veto[0]);
            float f = segments;
            for (int i = 1; i <= segments; i++)
            {
                var ang = (i / f) * System.MathF.Tau;
                veto[0].Pos = mat.TransformPoint(pos.X + Calc.Cos(ang) * radius, pos.Y + Calc.Sin(ang) * radius);
                mesh.AddVertex(ref veto[0]);
                mesh.AddIndices(a++, b++);
            }
        }

        public static void DrawPoint(Vector2 pos, Color4 color)
        {
            SetVetoMode(PrimitiveType.Points);

            veto[0].Pos = mat.TransformPoint(pos);
            veto[0].Col = color;
            mesh.AddIndex(mesh.VertexCount);
            mesh.AddVertex(ref veto[0]);
        }
        public static void DrawPoints(IEnumerable<Vector2> points, Color4 color)
        {
            SetVetoMode(PrimitiveType.Points);

            veto[0].Col = color;
            foreach (var pos in points)
            {
                veto[0].Pos = mat.TransformPoint(pos);
                mesh.AddIndex(mesh.VertexCount);
                mesh.AddVertex(ref veto[0]);
            }
        }
    }
}
