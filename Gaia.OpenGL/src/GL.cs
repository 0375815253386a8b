/*
 * Engine code calls OpenGL through these typed C# methods instead of raw native addresses, using
 * static unmanaged function pointers. LoadFunctions must run before any other member, because
 * until it fills the pointers every wrapper would call through a null function pointer. It also
 * caches the texture unit limit. Wrappers cast the engine's enums to the uint codes GL expects,
 * and they pin managed arrays and strings with fixed only for the length of each native call. The
 * Gen, Delete and InfoLog helpers share one pattern across the several GL functions that have the
 * same native signature.
 */
using System;
using System.Text;
using Gaia.Engine;
namespace Gaia.OpenGL
{
    /// <summary>
    /// The OpenGL 3.3 core calls the back end uses, as function pointers that LoadFunctions fetches
    /// from the platform plugin once its context exists. GL booleans are passed as bytes.
    /// </summary>
    public static unsafe class GL
    {
        /// <summary>
        /// ActiveTexture adds the unit number to this base, so unit 3 becomes this value plus 3.
        /// </summary>
        const uint Texture0 = 0x84C0;
        /// <summary>
        /// This is the query key that LoadFunctions passes to glGetIntegerv once every pointer is
        /// set.
        /// </summary>
        const uint MaxTextureImageUnitsParam = 0x8872;

        /// <summary>
        /// Fields are grouped by native signature. Each group's pointer type must match the C
        /// signature exactly, because a wrong cast is not detected when the function is loaded and
        /// corrupts the call when it is made.
        /// </summary>
        static delegate* unmanaged<uint, void> glEnable, glDisable, glCullFace, glFrontFace, glBlendEquation, glClear,
            glActiveTexture, glUseProgram, glBindVertexArray, glCompileShader, glLinkProgram, glDeleteProgram,
            glDeleteShader, glEnableVertexAttribArray;
        static delegate* unmanaged<uint, uint, void> glBlendFunc, glBindFramebuffer, glBindTexture, glBindBuffer,
            glAttachShader, glDetachShader;
        static delegate* unmanaged<int, int, int, int, void> glViewport, glScissor;
        static delegate* unmanaged<float, float, float, float, void> glClearColor;
        /// <summary>
        /// All of these take a count and a pointer to an array of uint names, which lets Gen and
        /// Delete share one helper for every object kind.
        /// </summary>
        static delegate* unmanaged<int, uint*, void> glGenVertexArrays, glGenBuffers, glGenTextures, glGenFramebuffers,
            glDeleteVertexArrays, glDeleteBuffers, glDeleteTextures, glDeleteFramebuffers, glDrawBuffers;
        static delegate* unmanaged<uint, int*, void> glGetIntegerv;
        static delegate* unmanaged<uint, uint, int*, void> glGetShaderiv, glGetProgramiv;
        static delegate* unmanaged<uint, int, int*, byte*, void> glGetShaderInfoLog, glGetProgramInfoLog;
        /// <summary>
        /// The byte size is a pointer-sized signed integer, so BufferData's int widens into it.
        /// </summary>
        static delegate* unmanaged<uint, nint, void*, uint, void> glBufferData;
        static delegate* unmanaged<uint, int, uint, nint, void> glDrawElements;
        static delegate* unmanaged<uint, int, uint, byte, int, nint, void> glVertexAttribPointer;
        /// <summary>
        /// Takes an array of string pointers and a parallel array of lengths; ShaderSource passes a
        /// single entry of each.
        /// </summary>
        static delegate* unmanaged<uint, int, byte**, int*, void> glShaderSource;
        static delegate* unmanaged<uint, uint> glCreateShader;
        static delegate* unmanaged<uint> glCreateProgram;
        static delegate* unmanaged<uint, uint, int, int*, int*, uint*, byte*, void> glGetActiveUniform;
        /// <summary>
        /// Returns -1 for a name that is not an active uniform, and the uniform setters ignore that
        /// location.
        /// </summary>
        static delegate* unmanaged<uint, byte*, int> glGetUniformLocation;
        static delegate* unmanaged<int, float, void> glUniform1f;
        static delegate* unmanaged<int, float, float, void> glUniform2f;
        static delegate* unmanaged<int, float, float, float, void> glUniform3f;
        static delegate* unmanaged<int, float, float, float, float, void> glUniform4f;
        static delegate* unmanaged<int, int, void> glUniform1i;
        /// <summary>
        /// Both matrix uploads share one signature: location, matrix count, transpose flag and a
        /// pointer to the floats.
        /// </summary>
        static delegate* unmanaged<int, int, byte, float*, void> glUniformMatrix3x2fv, glUniformMatrix4fv;
        static delegate* unmanaged<uint, uint, uint, uint, int, void> glFramebufferTexture2D;
        /// <summary>
        /// The internal format is a signed int while format and type are unsigned, following GL's C
        /// declaration.
        /// </summary>
        static delegate* unmanaged<uint, int, int, int, int, int, uint, uint, nint, void> glTexImage2D;
        static delegate* unmanaged<uint, uint, int, void> glTexParameteri;
        static delegate* unmanaged<uint, int, uint, uint, nint, void> glGetTexImage;

        /// <summary>
        /// Read once in LoadFunctions, from GL_MAX_TEXTURE_IMAGE_UNITS.
        /// </summary>
        public static int MaxTextureImageUnits { get; private set; }

        /// <summary>
        /// Needs a current context, so it runs after the platform plugin's Init has made one.
        /// </summary>
        public static void LoadFunctions()
        {
            // The local helper P keeps each lookup to one name. Every address it returns is stored
            // exactly as given, with no null check.
            var platform = App.GetPlugin<PlatformPlugin>();
            nint P(string name) => platform.GetProcAddress(name);

            // Each cast must name the same signature as the field's declaration group above.
            glEnable = (delegate* unmanaged<uint, void>)P("glEnable");
            glDisable = (delegate* unmanaged<uint, void>)P("glDisable");
            glCullFace = (delegate* unmanaged<uint, void>)P("glCullFace");
            glFrontFace = (delegate* unmanaged<uint, void>)P("glFrontFace");
            glBlendEquation = (delegate* unmanaged<uint, void>)P("glBlendEquation");
            glClear = (delegate* unmanaged<uint, void>)P("glClear");
            glActiveTexture = (delegate* unmanaged<uint, void>)P("glActiveTexture");
            glUseProgram = (delegate* unmanaged<uint, void>)P("glUseProgram");
            glBindVertexArray = (delegate* unmanaged<uint, void>)P("glBindVertexArray");
            glCompileShader = (delegate* unmanaged<uint, void>)P("glCompileShader");
            glLinkProgram = (delegate* unmanaged<uint, void>)P("glLinkProgram");
            glDeleteProgram = (delegate* unmanaged<uint, void>)P("glDeleteProgram");
            glDeleteShader = (delegate* unmanaged<uint, void>)P("glDeleteShader");
            glEnableVertexAttribArray = (delegate* unmanaged<uint, void>)P("glEnableVertexAttribArray");
            glBlendFunc = (delegate* unmanaged<uint, uint, void>)P("glBlendFunc");
            glBindFramebuffer = (delegate* unmanaged<uint, uint, void>)P("glBindFramebuffer");
            glBindTexture = (delegate* unmanaged<uint, uint, void>)P("glBindTexture");
            glBindBuffer = (delegate* unmanaged<uint, uint, void>)P("glBindBuffer");
            glAttachShader = (delegate* unmanaged<uint, uint, void>)P("glAttachShader");
            glDetachShader = (delegate* unmanaged<uint, uint, void>)P("glDetachShader");
            glViewport = (delegate* unmanaged<int, int, int, int, void>)P("glViewport");
            glScissor = (delegate* unmanaged<int, int, int, int, void>)P("glScissor");
            glClearColor = (delegate* unmanaged<float, float, float, float, void>)P("glClearColor");
            glGenVertexArrays = (delegate* unmanaged<int, uint*, void>)P("glGenVertexArrays");
            glGenBuffers = (delegate* unmanaged<int, uint*, void>)P("glGenBuffers");
            glGenTextures = (delegate* unmanaged<int, uint*, void>)P("glGenTextures");
            glGenFramebuffers = (delegate* unmanaged<int, uint*, void>)P("glGenFramebuffers");
            glDeleteVertexArrays = (delegate* unmanaged<int, uint*, void>)P("glDeleteVertexArrays");
            glDeleteBuffers = (delegate* unmanaged<int, uint*, void>)P("glDeleteBuffers");
            glDeleteTextures = (delegate* unmanaged<int, uint*, void>)P("glDeleteTextures");
            glDeleteFramebuffers = (delegate* unmanaged<int, uint*, void>)P("glDeleteFramebuffers");
            glDrawBuffers = (delegate* unmanaged<int, uint*, void>)P("glDrawBuffers");
            glGetIntegerv = (delegate* unmanaged<uint, int*, void>)P("glGetIntegerv");
            glGetShaderiv = (delegate* unmanaged<uint, uint, int*, void>)P("glGetShaderiv");
            glGetProgramiv = (delegate* unmanaged<uint, uint, int*, void>)P("glGetProgramiv");
            glGetShaderInfoLog = (delegate* unmanaged<uint, int, int*, byte*, void>)P("glGetShaderInfoLog");
            glGetProgramInfoLog = (delegate* unmanaged<uint, int, int*, byte*, void>)P("glGetProgramInfoLog");
            glBufferData = (delegate* unmanaged<uint, nint, void*, uint, void>)P("glBufferData");
            glDrawElements = (delegate* unmanaged<uint, int, uint, nint, void>)P("glDrawElements");
            glVertexAttribPointer = (delegate* unmanaged<uint, int, uint, byte, int, nint, void>)P("glVertexAttribPointer");
            glShaderSource = (delegate* unmanaged<uint, int, byte**, int*, void>)P("glShaderSource");
            glCreateShader = (delegate* unmanaged<uint, uint>)P("glCreateShader");
            glCreateProgram = (delegate* unmanaged<uint>)P("glCreateProgram");
            glGetActiveUniform = (delegate* unmanaged<uint, uint, int, int*, int*, uint*, byte*, void>)P("glGetActiveUniform");
            glGetUniformLocation = (delegate* unmanaged<uint, byte*, int>)P("glGetUniformLocation");
            glUniform1f = (delegate* unmanaged<int, float, void>)P("glUniform1f");
            glUniform2f = (delegate* unmanaged<int, float, float, void>)P("glUniform2f");
            glUniform3f = (delegate* unmanaged<int, float, float, float, void>)P("glUniform3f");
            glUniform4f = (delegate* unmanaged<int, float, float, float, float, void>)P("glUniform4f");
            glUniform1i = (delegate* unmanaged<int, int, void>)P("glUniform1i");
            glUniformMatrix3x2fv = (delegate* unmanaged<int, int, byte, float*, void>)P("glUniformMatrix3x2fv");
            glUniformMatrix4fv = (delegate* unmanaged<int, int, byte, float*, void>)P("glUniformMatrix4fv");
            glFramebufferTexture2D = (delegate* unmanaged<uint, uint, uint, uint, int, void>)P("glFramebufferTexture2D");
            glTexImage2D = (delegate* unmanaged<uint, int, int, int, int, int, uint, uint, nint, void>)P("glTexImage2D");
            glTexParameteri = (delegate* unmanaged<uint, uint, int, void>)P("glTexParameteri");
            glGetTexImage = (delegate* unmanaged<uint, int, uint, uint, nint, void>)P("glGetTexImage");

            // glGetIntegerv writes through a pointer, and a property has no address, so the value
            // goes through a local.
            int units;
            glGetIntegerv(MaxTextureImageUnitsParam, &units);
            MaxTextureImageUnits = units;
        }

        /// <summary>
        /// These wrappers pass the enum value unchanged as GL's uint code, so each enum member must
        /// hold GL's numeric value.
        /// </summary>
        public static void Enable(EnableCap cap) => glEnable((uint)cap);
        public static void Disable(EnableCap cap) => glDisable((uint)cap);
        public static void CullFace(CullFace mode) => glCullFace((uint)mode);
        public static void FrontFace(FrontFace mode) => glFrontFace((uint)mode);
        public static void BlendEquation(BlendEquation mode) => glBlendEquation((uint)mode);
        public static void BlendFunc(BlendFactor src, BlendFactor dst) => glBlendFunc((uint)src, (uint)dst);
        /// <summary>
        /// Binding fbo 0 selects the default window framebuffer.
        /// </summary>
        public static void BindFramebuffer(FramebufferTarget target, uint fbo) => glBindFramebuffer((uint)target, fbo);
        /// <summary>
        /// In both Viewport and Scissor, x and y are the lower-left corner in pixels.
        /// </summary>
        public static void Viewport(int x, int y, int w, int h) => glViewport(x, y, w, h);
        public static void Scissor(int x, int y, int w, int h) => glScissor(x, y, w, h);

        /// <summary>
        /// Takes a unit number, 0 for GL_TEXTURE0.
        /// </summary>
        public static void ActiveTexture(uint unit) => glActiveTexture(Texture0 + unit);
        public static void BindTexture(TextureTarget target, uint texture) => glBindTexture((uint)target, texture);
        public static void ClearColor(float r, float g, float b, float a) => glClearColor(r, g, b, a);
        /// <summary>
        /// GL treats the mask as a bit field, so OR-ed flags clear several buffers in one call.
        /// </summary>
        public static void Clear(BufferBit mask) => glClear((uint)mask);
        public static void UseProgram(uint program) => glUseProgram(program);
        public static void BindVertexArray(uint vao) => glBindVertexArray(vao);
        public static void BindBuffer(BufferTarget target, uint buffer) => glBindBuffer((uint)target, buffer);

        /// <summary>
        /// Size is in bytes and is passed unchanged; a float[] of 6 items needs 24. Pinning only
        /// for the call is enough because glBufferData copies the data. A null or empty array pins
        /// as a null pointer, which makes GL allocate storage without filling it.
        /// </summary>
        public static void BufferData<T>(BufferTarget target, int size, T[] data, BufferUsage usage) where T : unmanaged
        {
            fixed (T* p = data)
            {
                glBufferData((uint)target, size, p, (uint)usage);
            }
        }

        /// <summary>
        /// The offset is a byte offset into the element buffer bound to the current vertex array; 6
        /// ushort indices starting at index 3 mean count 6 and offset 6.
        /// </summary>
        public static void DrawElements(PrimitiveType mode, int count, IndexType type, IntPtr offset) => glDrawElements((uint)mode, count, (uint)type, offset);

        /// <summary>
        /// Asks GL for one name, which GL writes through the address of the stack local.
        /// </summary>
        static uint Gen(delegate* unmanaged<int, uint*, void> gen)
        {
            uint id;
            gen(1, &id);
            return id;
        }

        /// <summary>
        /// The id is taken by value so that its parameter slot can be passed by address as a
        /// one-element array.
        /// </summary>
        static void Delete(delegate* unmanaged<int, uint*, void> delete, uint id) => delete(1, &id);

        public static uint GenVertexArray() => Gen(glGenVertexArrays);
        public static uint GenBuffer() => Gen(glGenBuffers);
        public static uint GenTexture() => Gen(glGenTextures);
        public static uint GenFramebuffer() => Gen(glGenFramebuffers);
        public static void DeleteVertexArray(uint id) => Delete(glDeleteVertexArrays, id);
        public static void DeleteBuffer(uint id) => Delete(glDeleteBuffers, id);
        public static void DeleteTexture(uint id) => Delete(glDeleteTextures, id);
        public static void DeleteFramebuffer(uint id) => Delete(glDeleteFramebuffers, id);
        public static void DeleteProgram(uint program) => glDeleteProgram(program);
        public static void DeleteShader(uint shader) => glDeleteShader(shader);

        public static void EnableVertexAttribArray(uint index) => glEnableVertexAttribArray(index);
        /// <summary>
        /// The offset is a byte offset into the buffer bound to ArrayBuffer at call time, and the
        /// bound vertex array records that buffer. A stride of 0 means tightly packed.
        /// </summary>
        public static void VertexAttribPointer(uint index, int size, VertexType type, bool normalized, int stride, IntPtr offset)
            => glVertexAttribPointer(index, size, (uint)type, normalized ? (byte)1 : (byte)0, stride, offset);

        /// <summary>
        /// The explicit byte length means the UTF-8 bytes need no null terminator. s is a copy of
        /// the pinned pointer so that its address can serve as the one-entry string array.
        /// </summary>
        public static void ShaderSource(uint shader, string source)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(source);
            int length = bytes.Length;
            fixed (byte* p = bytes)
            {
                byte* s = p;
                glShaderSource(shader, 1, &s, &length);
            }
        }

        public static void CompileShader(uint shader) => glCompileShader(shader);

        /// <summary>
        /// glGetShaderiv writes through an int*, and an out parameter would first need pinning, so
        /// the value goes through a local.
        /// </summary>
        public static void GetShader(uint shader, ShaderParam param, out int value)
        {
            int v;
            glGetShaderiv(shader, (uint)param, &v);
            value = v;
        }

        public static string GetShaderInfoLog(uint shader)
        {
            // InfoLogLength counts the terminating null, so a log of "abc" reports 4 and an absent
            // log reports 0.
            GetShader(shader, ShaderParam.InfoLogLength, out int size);
            return InfoLog(glGetShaderInfoLog, shader, size);
        }

        /// <summary>
        /// Allocates one byte more than the reported size and tells GL the full buffer length. GL
        /// writes the character count without the terminator into length, so decoding stops before
        /// the null. When size is 0, the buffer is 1 byte and the result is an empty string.
        /// </summary>
        static string InfoLog(delegate* unmanaged<uint, int, int*, byte*, void> get, uint id, int size)
        {
            var log = new byte[size + 1];
            int length;
            fixed (byte* p = log)
            {
                get(id, log.Length, &length, p);
            }
            return Encoding.UTF8.GetString(log, 0, length);
        }

        public static uint CreateShader(ShaderType type) => glCreateShader((uint)type);
        public static uint CreateProgram() => glCreateProgram();
        public static void AttachShader(uint program, uint shader) => glAttachShader(program, shader);
        public static void DetachShader(uint program, uint shader) => glDetachShader(program, shader);
        public static void LinkProgram(uint program) => glLinkProgram(program);

        public static void GetProgram(uint program, ProgramParam param, out int value)
        {
            int v;
            glGetProgramiv(program, (uint)param, &v);
            value = v;
        }

        public static string GetProgramInfoLog(uint program)
        {
            GetProgram(program, ProgramParam.InfoLogLength, out int size);
            return InfoLog(glGetProgramInfoLog, program, size);
        }

        /// <summary>
        /// ActiveUniformMaxLength is queried again on every call and includes the null terminator.
        /// Decoding only length bytes drops that terminator. size is the element count, 1 for a
        /// non-array uniform, and t is GL's type code cast to UniformType.
        /// </summary>
        public static void GetActiveUniform(uint program, uint index, out int size, out UniformType type, out string name)
        {
            GetProgram(program, ProgramParam.ActiveUniformMaxLength, out int max);
            var buffer = new byte[max + 1];
            int length, s;
            uint t;
            fixed (byte* p = buffer)
            {
                glGetActiveUniform(program, index, buffer.Length, &length, &s, &t, p);
            }
            size = s;
            type = (UniformType)t;
            name = Encoding.UTF8.GetString(buffer, 0, length);
        }

        /// <summary>
        /// glGetUniformLocation reads a null-terminated name and takes no length, so a null
        /// character is appended before encoding; "mvp" becomes the bytes m, v, p, 0.
        /// </summary>
        public static int GetUniformLocation(uint program, string name)
        {
            fixed (byte* p = Encoding.UTF8.GetBytes(name + "\0"))
            {
                return glGetUniformLocation(program, p);
            }
        }

        /// <summary>
        /// The uniform setters act on the program currently selected with UseProgram, not on a
        /// program passed in.
        /// </summary>
        public static void Uniform1F(int loc, float x) => glUniform1f(loc, x);
        public static void Uniform2F(int loc, float x, float y) => glUniform2f(loc, x, y);
        public static void Uniform3F(int loc, float x, float y, float z) => glUniform3f(loc, x, y, z);
        public static void Uniform4F(int loc, float x, float y, float z, float w) => glUniform4f(loc, x, y, z, w);
        public static void Uniform1I(int loc, int x) => glUniform1i(loc, x);
        /// <summary>
        /// value must point at count matrices of 6 floats for 3x2 or 16 floats for 4x4. With
        /// transpose true, GL reads the floats as row-major.
        /// </summary>
        public static void UniformMatrix3x2FV(int loc, int count, bool transpose, float* value)
            => glUniformMatrix3x2fv(loc, count, transpose ? (byte)1 : (byte)0, value);
        public static void UniformMatrix4FV(int loc, int count, bool transpose, float* value)
            => glUniformMatrix4fv(loc, count, transpose ? (byte)1 : (byte)0, value);

        /// <summary>
        /// This attaches to whichever framebuffer is bound to target, so BindFramebuffer must come
        /// first.
        /// </summary>
        public static void FramebufferTexture2D(FramebufferTarget target, TextureAttachment attachment, TextureTarget texTarget, uint texture, int level)
            => glFramebufferTexture2D((uint)target, (uint)attachment, (uint)texTarget, texture, level);

        /// <summary>
        /// The cast relies on each DrawBuffer being a 4-byte value, since GL reads n consecutive
        /// uints; n should therefore not exceed buffers.Length.
        /// </summary>
        public static void DrawBuffers(int n, DrawBuffer[] buffers)
        {
            fixed (DrawBuffer* p = buffers)
            {
                glDrawBuffers(n, (uint*)p);
            }
        }

        /// <summary>
        /// data is a raw address. IntPtr.Zero allocates the level without uploading pixels.
        /// Otherwise data must hold width*height pixels of the given format and type, for example 4
        /// bytes each for RGBA unsigned bytes. Core GL requires border to be 0.
        /// </summary>
        public static void TexImage2D(TextureTarget target, int level, TextureFormat internalFormat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr data)
            => glTexImage2D((uint)target, level, (int)internalFormat, width, height, border, (uint)format, (uint)type, data);
        /// <summary>
        /// This sets the parameter on the texture currently bound to target.
        /// </summary>
        public static void TexParameterI(TextureTarget target, TextureParam param, int value) => glTexParameteri((uint)target, (uint)param, value);
        /// <summary>
        /// data must have room for the whole level in the given format and type; a 64x64 RGBA
        /// unsigned-byte level needs 16384 bytes.
        /// </summary>
        public static void GetTexImage(TextureTarget target, int level, PixelFormat format, PixelType type, IntPtr data)
            => glGetTexImage((uint)target, level, (uint)format, (uint)type, data);
    }
}
