/*
 * Holds a mesh's vertices and indices in growable CPU arrays and owns the GL vertex array and the
 * two buffers that GraphicsGL.Draw binds to draw the mesh. Every edit sets a changed flag; Draw
 * reads the flags, uploads the used range and clears them, so any number of edits between two
 * draws leads to one upload per array. Init fixes the vertex attribute layout at shader locations
 * 0 to 6, matching the inputs that ShaderGL's vertex header declares.
 */
using System;
using System.Runtime.InteropServices;
using Gaia.Engine;
namespace Gaia.OpenGL
{
    public class MeshGL : Mesh
    {
        public uint Vao { get; private set; }
        public uint VertexBuffer { get; private set; }
        public uint IndexBuffer { get; private set; }

        /// <summary>
        /// Capacity can exceed vertexCount; only the first vertexCount entries are in use and
        /// uploaded.
        /// </summary>
        internal Vertex[] vertices;
        internal int vertexCount;

        internal int[] indices;
        internal int indexCount;

        public override int VertexCount
        {
            get
            {
                return vertexCount;
            }
        }

        public override int IndexCount
        {
            get
            {
                return indexCount;
            }
        }

        /// <summary>
        /// Creates the GL objects and records the attribute layout in the VAO, which also keeps the
        /// index buffer binding, so Draw can restore all of it by binding the VAO.
        /// </summary>
        protected override void Init()
        {
            Vao = GL.GenVertexArray();
            VertexBuffer = GL.GenBuffer();
            IndexBuffer = GL.GenBuffer();

            GL.BindVertexArray(Vao);
            GL.BindBuffer(BufferTarget.Array, VertexBuffer);
            GL.BindBuffer(BufferTarget.ElementArray, IndexBuffer);

            const uint locPos = 0;
            const uint locTex = 1;
            const uint locCol = 2;
            const uint locMult = 3;
            const uint locWash = 4;
            const uint locVeto = 5;
            const uint locMsdf = 6;

            GL.EnableVertexAttribArray(locPos);
            GL.EnableVertexAttribArray(locTex);
            GL.EnableVertexAttribArray(locCol);
            GL.EnableVertexAttribArray(locMult);
            GL.EnableVertexAttribArray(locWash);
            GL.EnableVertexAttribArray(locVeto);
            GL.EnableVertexAttribArray(locMsdf);

            // Offsets must match Vertex's field layout: two position floats at 0, two texture
            // coordinate floats at 8, four color bytes at 16, then one byte each for mult, wash,
            // veto and msdf at 20 to 23. Byte attributes are normalized, so 255 reads as 1.0 and
            // 128 as about 0.5 in the shader.
            int stride = Marshal.SizeOf<Vertex>();
            GL.VertexAttribPointer(locPos,  2, VertexType.Float,         false,  stride, new IntPtr(0));
            GL.VertexAttribPointer(locTex,  2, VertexType.Float,         false,  stride, new IntPtr(8));
            GL.VertexAttribPointer(locCol,  4, VertexType.UnsignedByte,  true,   stride, new IntPtr(16));
            GL.VertexAttribPointer(locMult, 1, VertexType.UnsignedByte,  true,   stride, new IntPtr(20));
            GL.VertexAttribPointer(locWash, 1, VertexType.UnsignedByte,  true,   stride, new IntPtr(21));
            GL.VertexAttribPointer(locVeto, 1, VertexType.UnsignedByte,  true,   stride, new IntPtr(22));
            GL.VertexAttribPointer(locMsdf, 1, VertexType.UnsignedByte,  true,   stride, new IntPtr(23));
        }

        /// <summary>
        /// Deletes the GL objects and zeroes the handles; the CPU arrays are left as they are.
        /// </summary>
        protected override void Dispose(bool destructor)
        {
            GL.DeleteVertexArray(Vao);
            GL.DeleteBuffer(VertexBuffer);
            GL.DeleteBuffer(IndexBuffer);
            Vao = 0;
            VertexBuffer = 0;
            IndexBuffer = 0;
        }

        #region Vertices

        /// <summary>
        /// Grows the array to exactly count, keeping existing entries through Array.Resize; it
        /// never shrinks, so clearing or lowering the count keeps the capacity.
        /// </summary>
        void EnsureVertices(int count)
        {
            if (vertices == null)
            {
                vertices = new Vertex[count];
            }
            else if (vertices.Length < count)
            {
                Array.Resize(ref vertices, count);
            }
        }
        
        /// <summary>
        /// Starts true so the first Draw uploads the vertex buffer.
        /// </summary>
        internal bool verticesChanged = true;

        /// <summary>
        /// Keeps the array and its capacity; only the count drops to zero.
        /// </summary>
        public override void ClearVertices()
        {
            vertexCount = 0;
            verticesChanged = true;
        }

        /// <summary>
        /// Entries newly brought into range keep whatever the array held, old vertices or defaults,
        /// until SetVertex writes them; an equal count changes nothing and marks nothing.
        /// </summary>
        public override void SetVertexCount(int count)
        {
            if (VertexCount != count)
            {
                EnsureVertices(count);
                vertexCount = count;
                verticesChanged = true;
            }
        }

        /// <summary>
        /// i is bounded only by the array's length, which can be larger than vertexCount.
        /// </summary>
        public override void GetVertex(int i, out Vertex value)
        {
            vertices[i].CopyTo(out value);
        }

        public override void SetVertex(int i, ref Vertex value)
        {
            value.CopyTo(out vertices[i]);
            verticesChanged = true;
        }

        /// <summary>
        /// Appends the first count entries of the given array; for example, with 4 vertices held,
        /// adding 6 ensures a capacity of 10 and copies them into slots 4 to 9.
        /// </summary>
        public override void AddVertices(Vertex[] vertices, int count)
        {
            EnsureVertices(vertexCount + count);
            Array.Copy(vertices, 0, this.vertices, vertexCount, count);
            vertexCount += count;
            verticesChanged = true;
        }

        #endregion

        #region Indices

        /// <summary>
        /// Follows the same grow-only rule as EnsureVertices, for the index array.
        /// </summary>
        void EnsureIndices(int count)
        {
            if (indices == null)
            {
                indices = new int[count];
            }
            else if (indices.Length < count)
            {
                Array.Resize(ref indices, count);
            }
        }

        /// <summary>
        /// Starts true so the first Draw uploads the index buffer.
        /// </summary>
        internal bool indicesChanged = true;

        public override void ClearIndices()
        {
            indexCount = 0;
            indicesChanged = true;
        }

        /// <summary>
        /// As with SetVertexCount, new entries keep old or zero values until they are set.
        /// </summary>
        public override void SetIndexCount(int count)
        {
            if (indexCount != count)
            {
                EnsureIndices(count);
                indexCount = count;
                indicesChanged = true;
            }
        }

        public override int GetIndex(int i)
        {
            return indices[i];
        }

        public override void SetIndex(int i, int value)
        {
            indices[i] = value;
            indicesChanged = true;
        }

        /// <summary>
        /// Appends indices as given, so they refer to positions in the mesh's whole vertex array,
        /// not to the vertices appended last.
        /// </summary>
        public override void AddIndices(int[] indices, int count)
        {
            EnsureIndices(indexCount + count);
            Array.Copy(indices, 0, this.indices, indexCount, count);
            indexCount += count;
            indicesChanged = true;
        }

        #endregion
    }
}
