/*
 * Abstract vertex and index buffer whose storage lives in a backend subclass, with instances
 * obtained through Graphics.CreateMesh. The helpers here build each add or replace operation from
 * the abstract count, get, set and bulk-add primitives. Disposal runs the backend Dispose once,
 * passing true from the finalizer and false from an explicit Dispose, and Disposed guards against
 * a second run.
 */
using System;

namespace Gaia.Engine
{
	public abstract class Mesh : IDisposable
	{
		public static Mesh Create()
		{
			return Graphics.CreateMesh();
		}

		public bool Disposed { get; private set; }

		~Mesh()
		{
			if (!Disposed)
			{
				Disposed = true;
				Dispose(true);
			}
		}

		internal void InitInternal()
		{
			Init();
		}

		public void Dispose()
		{
			if (!Disposed)
			{
				Disposed = true;
				Dispose(false);
				GC.SuppressFinalize(this);
			}
		}

		protected abstract void Init();
		protected abstract void Dispose(bool destructor);

		public void Clear()
		{
			ClearIndices();
			ClearVertices();
		}

		public abstract int VertexCount { get; }
		public abstract void ClearVertices();
		public abstract void SetVertexCount(int count);
		public abstract void GetVertex(int i, out Vertex value);
		public abstract void SetVertex(int i, ref Vertex value);
		public abstract void AddVertices(Vertex[] vertices, int count);

		public Vertex GetVertex(int i)
		{
			GetVertex(i, out Vertex v);
			return v;
		}

		public void SetVertex(int i, Vertex vert)
		{
			SetVertex(i, ref vert);
		}

		public void SetVertices(Vertex[] vertices)
		{
			ClearVertices();
			AddVertices(vertices, vertices.Length);
		}

		public void AddVertex(ref Vertex vert)
		{
			// Growing the count first makes the new last slot addressable, and VertexCount is read
			// again after the resize; with 5 vertices the count becomes 6 and the vertex lands at
			// index 5.
			SetVertexCount(VertexCount + 1);
			SetVertex(VertexCount - 1, ref vert);
		}

		public void AddVertex(ref Vertex a, ref Vertex b)
		{
			SetVertexCount(VertexCount + 2);
			SetVertex(VertexCount - 2, ref a);
			SetVertex(VertexCount - 1, ref b);
		}

		public void AddVertex(Vertex vert)
		{
			SetVertexCount(VertexCount + 1);
			SetVertex(VertexCount - 1, ref vert);
		}

		public abstract int IndexCount { get; }
		public abstract void ClearIndices();
		public abstract void SetIndexCount(int count);
		public abstract int GetIndex(int i);
		public abstract void SetIndex(int i, int value);
		public abstract void AddIndices(int[] indices, int count);

		public void SetIndices(int[] indices)
		{
			ClearIndices();
			AddIndices(indices, indices.Length);
		}

		public void AddIndex(int index)
		{
			SetIndexCount(IndexCount + 1);
			SetIndex(IndexCount - 1, index);
		}

		public void AddIndices(int a, int b)
		{
			SetIndexCount(IndexCount + 2);
			SetIndex(IndexCount - 2, a);
			SetIndex(IndexCount - 1, b);
		}

		public void AddIndices(int a, int b, int c)
		{
			SetIndexCount(IndexCount + 3);
			SetIndex(IndexCount - 3, a);
			SetIndex(IndexCount - 2, b);
			SetIndex(IndexCount - 1, c);
		}

		public void AddIndices(int a, int b, int c, int d)
		{
			SetIndexCount(IndexCount + 4);
			SetIndex(IndexCount - 4, a);
			SetIndex(IndexCount - 3, b);
			SetIndex(IndexCount - 2, c);
			SetIndex(IndexCount - 1, d);
		}

		/// <summary>
		/// Scratch buffer shared by all Mesh instances, so each AddQuad overwrites it, and
		/// AddIndices must consume it before the next AddQuad fills it again.
		/// </summary>
		static int[] quadInds = new int[6];

		/// <summary>
		/// Indices are computed from the vertex count before the vertices are added, which splits
		/// the quad into triangles (start, start+1, start+2) and (start, start+2, start+3). With 8
		/// existing vertices that gives 8,9,10 and 8,10,11. Only the first four entries of quad are
		/// added.
		/// </summary>
		public void AddQuad(Vertex[] quad)
		{
			var start = VertexCount;

			quadInds[0] = start + 0;
			quadInds[1] = start + 1;
			quadInds[2] = start + 2;
			quadInds[3] = start + 0;
			quadInds[4] = start + 2;
			quadInds[5] = start + 3;
			AddIndices(quadInds, 6);

			AddVertices(quad, 4);
		}

		public void AddQuad(ref Vertex a, ref Vertex b, ref Vertex c, ref Vertex d)
		{
			var start = VertexCount;

			quadInds[0] = start + 0;
			quadInds[1] = start + 1;
			quadInds[2] = start + 2;
			quadInds[3] = start + 0;
			quadInds[4] = start + 2;
			quadInds[5] = start + 3;
			AddIndices(quadInds, 6);

			SetVertexCount(start + 4);
			SetVertex(start + 0, ref a);
			SetVertex(start + 1, ref b);
			SetVertex(start + 2, ref c);
			SetVertex(start + 3, ref d);
		}
	}
}
