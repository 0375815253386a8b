/*
 * Builds a growable byte buffer by appending typed values at its end, in the same field order
 * BinReader reads them. Every write first calls Reserve so the array can hold size plus the new
 * bytes, then stores them and advances size. Integers are split into bytes low byte first by
 * shifting, floats and doubles go through overlay structs and WriteEndian, and strings get an int
 * byte-length prefix. Bytes past Size are left over from earlier writes and are not part of the
 * output.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Gaia.Engine
{
	public class BinWriter
	{
		public byte[] Bytes { get { return bytes; } }
		public int Size { get { return size; } }

		/// <summary>
		/// Starts at 32 bytes; Clear keeps this array, so its capacity only grows.
		/// </summary>
		private byte[] bytes = new byte[16 * 2];
		private int size;
		/// <summary>
		/// Grows only when needed, to the length Calc.NextPowerOf2 returns for size + len, and
		/// Array.Resize keeps the existing contents.
		/// </summary>
		private void Reserve(int len) { if (bytes.Length < size + len) Array.Resize(ref bytes, Calc.NextPowerOf2(size + len)); }

		public BinWriter()
		{
		}


		public void Clear()
		{
			// Only resets the write position; the array and its old bytes stay until they are
			// overwritten.
			size = 0;
		}

		public void WriteBool(bool val)
		{
			Reserve(1);
			byte b = 0;
			if (val)
				b++;
			bytes[size++] = b;
		}

		/// <summary>
		/// Copies a value's raw bytes so the output is little-endian: in memory order on
		/// little-endian machines and reversed otherwise. Example: 1.0f is written as 00 00 80 3F
		/// on either kind of machine.
		/// </summary>
		unsafe private void WriteEndian(byte* p, int len)
		{
			Reserve(len);
			if (BitConverter.IsLittleEndian)
			{
				for (int i = 0; i < len; i++)
					bytes[size++] = p[i];
			}
			else
			{
				for (int i = len - 1; i >= 0; i--)
					bytes[size++] = p[i];
			}
		}

		public void WriteBytes(byte[] bytes, int count)
		{
			Reserve(count);
			// Copies from the start of the source array, so count must not exceed its length.
			Array.Copy(bytes, 0, this.bytes, size, count);
			size += count;
		}

		public void WriteByte(byte val)
		{
			Reserve(1);
			bytes[size++] = val;
		}

		/// <summary>
		/// Overwrites two bytes at pos by moving the write position there and then restoring it, so
		/// Size does not change. If pos + 2 lies past Size, the bytes are written but still not
		/// counted.
		/// </summary>
		public void SetShort(int pos, short val)
		{
			int oldSize = size;
			size = pos;
			WriteShort(val);
			size = oldSize;
		}

		public void WriteShort(short val)
		{
			Reserve(2);
			bytes[size++] = (byte)val;
			bytes[size++] = (byte)(val >> 8);
		}

		/// <summary>
		/// Low byte first on every machine; WriteInt(258) yields 02 01 00 00.
		/// </summary>
		public void WriteInt(int val)
		{
			Reserve(4);
			bytes[size++] = (byte)val;
			bytes[size++] = (byte)(val >> 8);
			bytes[size++] = (byte)(val >> 16);
			bytes[size++] = (byte)(val >> 24);
		}

		public void WriteLong(long val)
		{
			Reserve(8);
			bytes[size++] = (byte)val;
			bytes[size++] = (byte)(val >> 8);
			bytes[size++] = (byte)(val >> 16);
			bytes[size++] = (byte)(val >> 24);
			bytes[size++] = (byte)(val >> 32);
			bytes[size++] = (byte)(val >> 40);
			bytes[size++] = (byte)(val >> 48);
			bytes[size++] = (byte)(val >> 56);
		}

		unsafe public void WriteFloat(float val)
		{
			FloatConverter convert = default(FloatConverter);
			convert.Value = val;
			WriteEndian(convert.Bytes, 4);
		}

		unsafe public void WriteDouble(double val)
		{
			DoubleConverter convert = default(DoubleConverter);
			convert.Value = val;
			WriteEndian(convert.Bytes, 8);
		}

		/// <summary>
		/// GetByteCount supplies both the prefix and the reserve size, so the UTF-8 bytes are
		/// encoded straight into the buffer at size.
		/// </summary>
		public void WriteString(ref string val)
		{
			int len = Encoding.UTF8.GetByteCount(val);
			WriteInt(len);
			Reserve(len);
			Encoding.UTF8.GetBytes(val, 0, val.Length, bytes, size);
			size += len;
		}

		public void WriteString(string val)
		{
			WriteString(ref val);
		}

		public void WriteVector2(Vector2 val)
		{
			WriteFloat(val.X);
			WriteFloat(val.Y);
		}

		public void WriteVector3(ref Vector3 val)
		{
			WriteFloat(val.X);
			WriteFloat(val.Y);
			WriteFloat(val.Z);
		}
		public void WriteVector3(Vector3 val) { WriteVector3(ref val); }

		public void WriteVector4(ref Vector4 val)
		{
			WriteFloat(val.X);
			WriteFloat(val.Y);
			WriteFloat(val.Z);
			WriteFloat(val.W);
		}
		public void WriteVector4(Vector4 val) { WriteVector4(ref val); }

		public void WritePoint2(Point2 val)
		{
			WriteInt(val.X);
			WriteInt(val.Y);
		}

		public void WritePoint3(ref Point3 val)
		{
			WriteInt(val.X);
			WriteInt(val.Y);
			WriteInt(val.Z);
		}
		public void WritePoint3(Point3 val) { WritePoint3(ref val); }

		public void WriteRectangle(ref Rectangle val)
		{
			WriteFloat(val.X);
			WriteFloat(val.Y);
			WriteFloat(val.W);
			WriteFloat(val.H);
		}
		public void WriteRectangle(Rectangle val) { WriteRectangle(ref val); }

		public void WriteRectangleI(ref RectangleI val)
		{
			WriteInt(val.X);
			WriteInt(val.Y);
			WriteInt(val.W);
			WriteInt(val.H);
		}
		public void WriteRectangleI(RectangleI val) { WriteRectangleI(ref val); }

		/// <summary>
		/// Takes a Color4 but writes only R, G and B, dropping alpha.
		/// </summary>
		public void WriteColor3(Color4 color)
		{
			Reserve(3);
			bytes[size++] = color.R;
			bytes[size++] = color.G;
			bytes[size++] = color.B;
		}

		public void WriteColor4(Color4 color)
		{
			Reserve(4);
			bytes[size++] = color.R;
			bytes[size++] = color.G;
			bytes[size++] = color.B;
			bytes[size++] = color.A;
		}
	}

	/// <summary>
	/// Both fields start at offset 0, so Bytes views the same four bytes as Value without any
	/// conversion.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	unsafe struct FloatConverter
	{
		[FieldOffset(0)]
		public float Value;
		[FieldOffset(0)]
		public fixed byte Bytes[4];
	}

	[StructLayout(LayoutKind.Explicit)]
	unsafe struct DoubleConverter
	{
		[FieldOffset(0)]
		public double Value;
		[FieldOffset(0)]
		public fixed byte Bytes[8];
	}
}
