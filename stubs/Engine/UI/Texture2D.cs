// Stand-in for UnityEngine's Texture2D and its ImageConversion.LoadImage (headless: reads a PNG's size only; see README).
using System;
using System.Buffers.Binary;

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4 }

	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}

		// Takes the size from the PNG's IHDR chunk; false if the bytes are not a PNG.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
				return false;
			width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
			height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
			return true;
		}
	}
}
