// Stand-in for UnityEngine.Texture2D (Unity engine): a texture with real pixels in memory (blank until set); LoadImage reads the size of a PNG or JPEG, ReadPixels reads a blank screen, EncodeToPNG writes a real PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		Color[] pixels;

		internal Texture2D()
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			textureWidth = width;
			textureHeight = height;
		}

		Color[] Pixels()
		{
			int count = Math.Max(0, textureWidth) * Math.Max(0, textureHeight);
			if(pixels == null || pixels.Length != count)
				pixels = new Color[count];
			return pixels;
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels().Clone();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] all = Pixels();
			Color[] block = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
			for(int row = 0; row < blockHeight; row++)
			{
				for(int col = 0; col < blockWidth; col++)
				{
					int sx = x + col;
					int sy = y + row;
					if(sx >= 0 && sy >= 0 && sx < textureWidth && sy < textureHeight)
						block[row * blockWidth + col] = all[sy * textureWidth + sx];
				}
			}
			return block;
		}

		// Nothing is ever drawn, so the screen reads as cleared (black, opaque)
		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			Color[] all = Pixels();
			int w = (int)source.width;
			int h = (int)source.height;
			for(int row = 0; row < h; row++)
			{
				for(int col = 0; col < w; col++)
				{
					int x = destX + col;
					int y = destY + row;
					if(x >= 0 && y >= 0 && x < textureWidth && y < textureHeight)
						all[y * textureWidth + x] = new Color(0f, 0f, 0f, 1f);
				}
			}
		}

		public void Apply()
		{
		}

		// Takes the size of a PNG or JPEG image; the pixels stay blank. False when the data is no such image.
		public bool LoadImage(byte[] data)
		{
			int w;
			int h;
			if(!ReadImageSize(data, out w, out h))
				return false;
			textureWidth = w;
			textureHeight = h;
			pixels = null;
			return true;
		}

		static bool ReadImageSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if(data == null)
				return false;
			if(data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return w > 0 && h > 0;
			}
			if(data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while(i + 9 < data.Length)
				{
					if(data[i] != 0xFF)
						return false;
					byte marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					if(marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (data[i + 5] << 8) | data[i + 6];
						w = (data[i + 7] << 8) | data[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		public byte[] EncodeToPNG()
		{
			Color[] all = Pixels();
			MemoryStream raw = new MemoryStream();
			using(ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				byte[] line = new byte[1 + textureWidth * 4];
				// PNG rows run from the top; Unity's rows run from the bottom
				for(int y = textureHeight - 1; y >= 0; y--)
				{
					for(int x = 0; x < textureWidth; x++)
					{
						Color32 c = all[y * textureWidth + x];
						line[1 + x * 4] = c.r;
						line[2 + x * 4] = c.g;
						line[3 + x * 4] = c.b;
						line[4 + x * 4] = c.a;
					}
					z.Write(line, 0, line.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, textureWidth);
			WriteInt(header, 4, textureHeight);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] chunk = new byte[12 + data.Length];
			WriteInt(chunk, 0, data.Length);
			for(int i = 0; i < 4; i++)
				chunk[4 + i] = (byte)type[i];
			Array.Copy(data, 0, chunk, 8, data.Length);
			WriteInt(chunk, 8 + data.Length, (int)Crc(chunk, 4, 4 + data.Length));
			stream.Write(chunk, 0, chunk.Length);
		}

		static uint Crc(byte[] buffer, int offset, int count)
		{
			uint crc = 0xFFFFFFFF;
			for(int i = offset; i < offset + count; i++)
			{
				crc ^= buffer[i];
				for(int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return ~crc;
		}
	}
}
