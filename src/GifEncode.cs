using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Writes the captured replay frames as an animated GIF (GIF89a, looping extension, one frame delay,
/// LZW image data) over several frames: EncodeGIFStaged starts it and GifCapture encodes one frame per
/// EncodeNextFrame call. Colours map to a fixed 6x7x6 colour cube. The finished file is saved to the
/// given path and kept in PreviousFileStream for uploading.
/// </summary>
public static class GifEncode
{
	public static bool CreatingGif { get; private set; }
	public static float GifProgress { get; private set; }
	public static MemoryStream PreviousFileStream { get; private set; }
	public static int LastGifWidth { get; private set; }
	public static int LastGifHeight { get; private set; }

	private static MemoryStream stream;
	private static string filePath;
	private static Texture2D[] frames;
	private static int nextFrame;
	private static int width;
	private static int height;
	private static int delayCentiseconds;

	/// <summary>
	/// repeat is the loop count (0 loops forever, below 0 plays once). quality and numColours are
	/// not needed by the fixed 252-colour palette.
	/// </summary>
	public static void EncodeGIFStaged(string path, Texture2D[] textures, int gifWidth, int gifHeight, float frameDelay, int repeat, int quality, int numColours)
	{
		filePath = path;
		frames = textures;
		nextFrame = 0;
		width = gifWidth;
		height = gifHeight;
		delayCentiseconds = Mathf.Max(1, Mathf.RoundToInt(frameDelay * 100f));
		stream = new MemoryStream();
		WriteText("GIF89a");
		WriteShort(width);
		WriteShort(height);
		stream.WriteByte(0xF7); // global colour table of 256 entries, 8 bits per primary
		stream.WriteByte(0);
		stream.WriteByte(0);
		for (int i = 0; i < 256; i++)
		{
			// Index (r * 7 + g) * 6 + b with r, b in 0..5 and g in 0..6; the last 4 entries are black.
			stream.WriteByte((byte)(i < 252 ? i / 42 * 51 : 0));
			stream.WriteByte((byte)(i < 252 ? i / 6 % 7 * 255 / 6 : 0));
			stream.WriteByte((byte)(i < 252 ? i % 6 * 51 : 0));
		}
		if (repeat >= 0)
		{
			stream.WriteByte(0x21);
			stream.WriteByte(0xFF);
			stream.WriteByte(11);
			WriteText("NETSCAPE2.0");
			stream.WriteByte(3);
			stream.WriteByte(1);
			WriteShort(repeat);
			stream.WriteByte(0);
		}
		GifProgress = 0f;
		CreatingGif = frames != null && frames.Length > 0;
		if (!CreatingGif)
		{
			Finish();
		}
	}

	public static void EncodeNextFrame(int count)
	{
		for (int i = 0; i < count && CreatingGif; i++)
		{
			WriteFrame(frames[nextFrame]);
			nextFrame++;
			GifProgress = nextFrame / (float)frames.Length;
			if (nextFrame >= frames.Length)
			{
				Finish();
			}
		}
	}

	public static void ClosePreviousFileStream()
	{
		if (PreviousFileStream != null)
		{
			PreviousFileStream.Dispose();
			PreviousFileStream = null;
		}
	}

	private static void Finish()
	{
		stream.WriteByte(0x3B);
		CreatingGif = false;
		frames = null;
		ClosePreviousFileStream();
		PreviousFileStream = stream;
		stream = null;
		LastGifWidth = width;
		LastGifHeight = height;
		try
		{
			File.WriteAllBytes(filePath, PreviousFileStream.ToArray());
			Debug.Log("GIF saved: " + filePath);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to save GIF " + filePath + ": " + e.Message);
		}
	}

	private static void WriteFrame(Texture2D texture)
	{
		// Graphic control extension: the frame's delay.
		stream.WriteByte(0x21);
		stream.WriteByte(0xF9);
		stream.WriteByte(4);
		stream.WriteByte(0);
		WriteShort(delayCentiseconds);
		stream.WriteByte(0);
		stream.WriteByte(0);
		// Image descriptor: the whole canvas, no local colour table.
		stream.WriteByte(0x2C);
		WriteShort(0);
		WriteShort(0);
		WriteShort(width);
		WriteShort(height);
		stream.WriteByte(0);
		// Texture rows run bottom-up, GIF rows top-down.
		Color32[] pixels = texture.GetPixels32();
		int texWidth = texture.width, texHeight = texture.height;
		byte[] indices = new byte[width * height];
		for (int y = 0; y < height; y++)
		{
			int row = (Math.Min(height - 1 - y, texHeight - 1)) * texWidth;
			for (int x = 0; x < width; x++)
			{
				Color32 c = pixels[row + Math.Min(x, texWidth - 1)];
				indices[y * width + x] = (byte)(((c.r * 5 + 127) / 255 * 7 + (c.g * 6 + 127) / 255) * 6 + (c.b * 5 + 127) / 255);
			}
		}
		WriteLzw(indices);
	}

	/// <summary>
	/// Variable-length LZW codes (9 to 12 bits, clear code 256, end code 257), packed from the lowest
	/// bit into sub-blocks of up to 255 bytes.
	/// </summary>
	private static void WriteLzw(byte[] indices)
	{
		const int ClearCode = 256, EndCode = 257, MaxCodes = 4096;
		stream.WriteByte(8);
		Dictionary<int, int> table = new Dictionary<int, int>(MaxCodes);
		byte[] block = new byte[256];
		int blockLength = 0, bits = 0, bitCount = 0, codeSize = 9, nextCode = EndCode + 1;
		Action<int> emit = code =>
		{
			bits |= code << bitCount;
			bitCount += codeSize;
			while (bitCount >= 8)
			{
				block[1 + blockLength++] = (byte)bits;
				bits >>= 8;
				bitCount -= 8;
				if (blockLength == 255)
				{
					block[0] = 255;
					stream.Write(block, 0, 256);
					blockLength = 0;
				}
			}
		};
		emit(ClearCode);
		int prefix = indices[0];
		for (int i = 1; i < indices.Length; i++)
		{
			int key = (prefix << 8) | indices[i];
			int code;
			if (table.TryGetValue(key, out code))
			{
				prefix = code;
				continue;
			}
			emit(prefix);
			if (nextCode < MaxCodes)
			{
				table[key] = nextCode;
				if (nextCode == 1 << codeSize)
				{
					codeSize++;
				}
				nextCode++;
			}
			else
			{
				emit(ClearCode);
				table.Clear();
				codeSize = 9;
				nextCode = EndCode + 1;
			}
			prefix = indices[i];
		}
		emit(prefix);
		emit(EndCode);
		if (bitCount > 0)
		{
			codeSize = 8 - bitCount;
			emit(0);
		}
		if (blockLength > 0)
		{
			block[0] = (byte)blockLength;
			stream.Write(block, 0, blockLength + 1);
		}
		stream.WriteByte(0);
	}

	private static void WriteShort(int value)
	{
		stream.WriteByte((byte)value);
		stream.WriteByte((byte)(value >> 8));
	}

	private static void WriteText(string text)
	{
		for (int i = 0; i < text.Length; i++)
		{
			stream.WriteByte((byte)text[i]);
		}
	}
}
