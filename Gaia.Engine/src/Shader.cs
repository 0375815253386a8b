/*
 * Abstract GPU program wrapper. Its static factories pass vertex and fragment source text, either
 * given directly or read from two files, to Graphics.CreateShader. Internal hooks let the engine
 * compile and bind the program through the backend's Compile and MakeCurrent. Parameters are
 * addressed by name or index, and disposal runs the backend Dispose once, with true only from the
 * finalizer.
 */
using System;
using System.IO;

namespace Gaia.Engine
{
	public abstract class Shader : IDisposable
	{
		public static Shader Create(string vertSource, string fragSource)
		{
			return Graphics.CreateShader(ref vertSource, ref fragSource);
		}

		public static Shader LoadFiles(string vertFile, string fragFile)
		{
			var vertSource = File.ReadAllText(vertFile);
			var fragSource = File.ReadAllText(fragFile);
			return Graphics.CreateShader(ref vertSource, ref fragSource);
		}

		public bool Disposed { get; private set; }

		~Shader()
		{
			if (!Disposed)
			{
				Disposed = true;
				Dispose(true);
			}
		}

		internal void CompileInternal(ref string vertSource, ref string fragSource)
		{
			Compile(vertSource, fragSource);
		}

		internal void MakeCurrentInternal()
		{
			MakeCurrent();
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

		protected abstract void Compile(string vertSource, string fragSource);
		protected abstract void Dispose(bool destructor);
		protected abstract void MakeCurrent();

		public abstract int ParamCount { get; }
		public abstract string ParamName(int index);
		public abstract ShaderParamType ParamType(int index);
		public abstract int ParamIndex(string name);
		/// <summary>
		/// Looks up the name on every call, so a caller that sets the same parameter often can keep
		/// the result of ParamIndex and use the index overload.
		/// </summary>
		public void SetParam(string name, ref ShaderParamValue value)
		{
			var index = ParamIndex(name);
			SetParam(index, ref value);
		}
		public abstract void SetParam(int index, ref ShaderParamValue value);
	}
}
