// Stand-in for Texture2D.EncodeToPNG: a real PNG (8-bit RGBA) of the texture's pixels; the
// texture's bottom row becomes the image's last row, as in Unity.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public sealed partial class Texture2D
	{
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--) {
				raw.WriteByte(0);
				for (int x = 0; x < width; x++) {
					Color32 c = pixels[y * width + x];
					raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);

			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 6;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			chunk(png, "IHDR", header);
			chunk(png, "IDAT", packed.ToArray());
			chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void chunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length], number = new byte[4];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			data.CopyTo(body, 4);
			BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
			s.Write(number, 0, 4);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body) {
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
			s.Write(number, 0, 4);
		}
	}
}
