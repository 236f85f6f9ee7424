// Stand-in for UnityEngine.Texture, Texture2D and TextureFormat: pixel size and raw bytes; LoadImage reads a PNG's real size from its IHDR header, a failed decode leaves Unity's 8x8 RGB24 placeholder.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		BGRA32 = 14,
	}

	public class Texture : Object
	{
		protected int _width;
		protected int _height;

		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
	}

	public class Texture2D : Texture
	{
		private TextureFormat _format;
		private byte[] _encoded;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			_width = width;
			_height = height;
			_format = textureFormat;
		}

		public TextureFormat format { get { return _format; } }

		/// <summary>Reads the size of a PNG from its header; anything else fails and leaves an 8x8 RGB24 placeholder.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (readPngSize(data, out w, out h))
			{
				_width = w;
				_height = h;
				_format = TextureFormat.RGBA32;
				_encoded = (byte[])data.Clone();
				return true;
			}
			_width = 8;
			_height = 8;
			_format = TextureFormat.RGB24;
			_encoded = null;
			return false;
		}

		/// <summary>
		/// markNonReadable is ignored; in Unity, true frees the CPU-side copy, so the pixels can no
		/// longer be read back.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable) { return LoadImage(data); }

		public byte[] GetRawTextureData()
		{
			// This returns a new zero-filled array sized width × height × bytes per pixel, so an
			// 8x8 RGB24 placeholder gives 192 bytes; Unity returns the texture's actual pixels,
			// including its mipmap levels.
			return new byte[_width * _height * bytesPerPixel(_format)];
		}

		/// <summary>
		/// Both overloads do nothing here, where Unity uploads pixel changes to the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		/// <summary>The PNG it was loaded from, or a blank PNG of its size.</summary>
		public byte[] EncodeToPNG()
		{
			if (_encoded != null) return (byte[])_encoded.Clone();
			return blankPng(Math.Max(1, _width), Math.Max(1, _height));
		}

		private static int bytesPerPixel(TextureFormat format)
		{
			switch (format)
			{
				case TextureFormat.Alpha8: return 1;
				case TextureFormat.ARGB4444: case TextureFormat.RGB565: return 2;
				case TextureFormat.RGB24: return 3;
				default: return 4;
			}
		}

		private static readonly byte[] PNG_SIGNATURE = { 137, 80, 78, 71, 13, 10, 26, 10 };

		private static bool readPngSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if (data == null || data.Length < 33) return false;
			for (int i = 0; i < 8; i++) if (data[i] != PNG_SIGNATURE[i]) return false;
			if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
			w = readInt(data, 16);
			h = readInt(data, 20);
			return w > 0 && h > 0;
		}

		private static int readInt(byte[] data, int offset)
		{
			return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
		}

		private static byte[] blankPng(int w, int h)
		{
			MemoryStream png = new MemoryStream();
			png.Write(PNG_SIGNATURE, 0, 8);
			byte[] ihdr = new byte[13];
			writeInt(ihdr, 0, w);
			writeInt(ihdr, 4, h);
			ihdr[8] = 8;	// bit depth
			ihdr[9] = 6;	// RGBA
			writeChunk(png, "IHDR", ihdr);
			MemoryStream idat = new MemoryStream();
			using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + w * 4];	// filter byte 0, transparent pixels
				for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
			}
			writeChunk(png, "IDAT", idat.ToArray());
			writeChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void writeInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static void writeChunk(Stream stream, string type, byte[] data)
		{
			byte[] header = new byte[8];
			writeInt(header, 0, data.Length);
			for (int i = 0; i < 4; i++) header[4 + i] = (byte)type[i];
			stream.Write(header, 0, 8);
			stream.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++) crc = crcStep(crc, header[i]);
			for (int i = 0; i < data.Length; i++) crc = crcStep(crc, data[i]);
			byte[] crcBytes = new byte[4];
			writeInt(crcBytes, 0, (int)(crc ^ 0xFFFFFFFFu));
			stream.Write(crcBytes, 0, 4);
		}

		private static uint crcStep(uint crc, byte b)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			return crc;
		}
	}
}
