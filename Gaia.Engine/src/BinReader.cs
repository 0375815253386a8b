/*
 * Reads typed values out of a byte array through a cursor, pos, that every Read method advances by
 * the size of what it consumed. Init points the reader at a buffer, a count of valid bytes and a
 * start offset, while ReadFromStream refills the current buffer from a network stream and grows it
 * as needed. Scalars are decoded with BitConverter in the machine's byte order, strings carry an
 * int byte-length prefix, and compound types read their fields in order. Inflate hands a slice
 * starting at the cursor to a native routine and moves the cursor past it.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Gaia.Engine
{
	public class BinReader
	{
		/// <summary>
		/// Takes raw pointers, so Inflate pins both arrays with fixed for the duration of the call.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("tools", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "inflate")]
		static extern unsafe bool inflate(byte* obuffer, int osize, byte* ibuffer, int isize);

		public byte[] Bytes { get { return bytes; } }
		public int Position { get { return pos; } }
		/// <summary>
		/// Count of valid bytes, which can be smaller than Bytes.Length; no Read method checks pos
		/// against it, so only the array's own bounds stop a read.
		/// </summary>
		public int Size { get { return size; } }

		private byte[] bytes;
		private int pos, size;

		public BinReader()
		{
		}

		public BinReader(byte[] bytes)
		{
			Init(bytes);
		}

		public BinReader(byte[] bytes, int size)
		{
			Init(bytes, size);
		}

		public BinReader(byte[] bytes, int size, int pos)
		{
			Init(bytes, size, pos);
		}

		public void Init(byte[] bytes)
		{
			Init(bytes, bytes.Length, 0);
		}

		public void Init(byte[] bytes, int size)
		{
			Init(bytes, size, 0);
		}

		public void Init(byte[] bytes, int size, int pos)
		{
			this.bytes = bytes;
			this.size = size;
			this.pos = pos;
		}

		// Useful for seeking
		public void SetPosition(int pos)
		{
			// No bounds check here; a position outside the buffer only fails on the next read.
			this.pos = pos;
		}

		/// <summary>
		/// Refills the buffer from offset 0 with up to maxSize bytes and stops early when Read
		/// returns 0. The buffer must already exist, and it is doubled whenever it fills, so the
		/// next Read always has room. Example: a 4-byte buffer with maxSize 10 reads 4, doubles to
		/// 8, reads up to 4 more, doubles to 16, then asks for at most 2.
		/// </summary>
		internal void ReadFromStream(NetworkStream stream, int maxSize)
		{
			pos = 0;
			size = 0;

			int length;
			while (size < maxSize && (length = stream.Read(bytes, size, Math.Min(bytes.Length - size, maxSize - size))) > 0)
			{
				size += length;
				if (size >= bytes.Length)
					Array.Resize(ref bytes, bytes.Length * 2);
			}
		}

		public void SkipBytes(int count) { pos += count; }

		public bool ReadBool() { return bytes[pos++] > 0; }
		public byte ReadByte() { return bytes[pos++]; }

		/// <summary>
		/// Moves pos past the value first, then decodes from pos - 2 in the machine's byte order.
		/// </summary>
		public short ReadShort() { pos += 2; return BitConverter.ToInt16(bytes, pos - 2); }
		public ushort ReadUShort() { pos += 2; return BitConverter.ToUInt16(bytes, pos - 2); }
		public ushort ReadWord() { pos += 2; return BitConverter.ToUInt16(bytes, pos - 2); }

		public int ReadInt() { pos += 4; return BitConverter.ToInt32(bytes, pos - 4); }
		public uint ReadUInt() { pos += 4; return BitConverter.ToUInt32(bytes, pos - 4); }
		public uint ReadDWord() { pos += 4; return BitConverter.ToUInt32(bytes, pos - 4); }

		public long ReadLong() { pos += 8; return BitConverter.ToInt64(bytes, pos - 8); }
		public ulong ReadULong() { pos += 8; return BitConverter.ToUInt64(bytes, pos - 8); }

		public float ReadFloat() { pos += 4; return BitConverter.ToSingle(bytes, pos - 4); }
		public double ReadDouble() { pos += 8; return BitConverter.ToDouble(bytes, pos - 8); }

		/// <summary>
		/// size is a UTF-8 byte count, not a character count, and pos advances by that many bytes.
		/// </summary>
		public void ReadChars(int size, out string val) { val = Encoding.UTF8.GetString(bytes, pos, size); pos += size; }
		public string ReadChars(int size) { string val; ReadChars(size, out val); return val; }

		/// <summary>
		/// Expects a 4-byte int length and then that many UTF-8 bytes, the layout
		/// BinWriter.WriteString produces; for a 2-byte string pos advances by 6.
		/// </summary>
		public void ReadString(out string val) { int length = ReadInt(); val = Encoding.UTF8.GetString(bytes, pos, length); pos += length; }
		public string ReadString() { string val; ReadString(out val); return val; }

		public Vector2 ReadVector2()
		{
			Vector2 val;
			val.X = ReadFloat();
			val.Y = ReadFloat();
			return val;
		}

		public void ReadVector3(out Vector3 val)
		{
			val.X = ReadFloat();
			val.Y = ReadFloat();
			val.Z = ReadFloat();
		}
		public Vector3 ReadVector3() { Vector3 val; ReadVector3(out val); return val; }

		public void ReadVector4(out Vector4 val)
		{
			val.X = ReadFloat();
			val.Y = ReadFloat();
			val.Z = ReadFloat();
			val.W = ReadFloat();
		}
		public Vector4 ReadVector4() { Vector4 val; ReadVector4(out val); return val; }

		public Point2 ReadPoint2()
		{
			Point2 val;
			val.X = ReadInt();
			val.Y = ReadInt();
			return val;
		}

		public void ReadPoint3(out Point3 val)
		{
			val.X = ReadInt();
			val.Y = ReadInt();
			val.Z = ReadInt();
		}
		public Point3 ReadPoint3() { Point3 val; ReadPoint3(out val); return val; }

		/// <summary>
		/// Reads four floats in X, Y, W, H order.
		/// </summary>
		public void ReadRectangle(out Rectangle val)
		{
			val.X = ReadFloat();
			val.Y = ReadFloat();
			val.W = ReadFloat();
			val.H = ReadFloat();
		}
		public Rectangle ReadRectangle() { Rectangle val; ReadRectangle(out val); return val; }

		public void ReadRectangleI(out RectangleI val)
		{
			val.X = ReadInt();
			val.Y = ReadInt();
			val.W = ReadInt();
			val.H = ReadInt();
		}
		public RectangleI ReadRectangleI() { RectangleI val; ReadRectangleI(out val); return val; }

		/// <summary>
		/// One byte per channel and no alpha byte.
		/// </summary>
		public Color3 ReadColor3()
		{
			Color3 val;
			val.R = ReadByte();
			val.G = ReadByte();
			val.B = ReadByte();
			return val;
		}

		public Color4 ReadColor4()
		{
			Color4 val;
			val.R = ReadByte();
			val.G = ReadByte();
			val.B = ReadByte();
			val.A = ReadByte();
			return val;
		}

		/// <summary>
		/// Checks that inputSize bytes starting at pos fit in the array (against its length, not
		/// Size) and that outputSize fits in output, and throws ArgumentOutOfRangeException
		/// otherwise. Example: pos 10 and inputSize 20 on a 25-byte array fail, because only 15
		/// bytes remain.
		/// </summary>
		public bool Inflate(int inputSize, byte[] output, int outputSize)
		{
			if (inputSize < 0 || pos < 0 || pos > bytes.Length || inputSize > bytes.Length - pos)
				throw new ArgumentOutOfRangeException("inputSize");
			if (outputSize < 0 || outputSize > output.Length)
				throw new ArgumentOutOfRangeException("outputSize");

			unsafe
			{
				fixed (byte* ibuffer = bytes)
				fixed (byte* obuffer = output)
				{
					int start = pos;
					// The cursor moves past the input before the native call, so it advances even
					// when inflate returns false.
					pos += inputSize;
					return inflate(obuffer, outputSize, ibuffer + start, inputSize);
				}
			}
		}

	}
}
