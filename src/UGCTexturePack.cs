/*
 * Keeps a pack of up to five head sets (head plus normal, angry, blink, dead and wince textures)
 * and five body textures, and converts it to and from an LZ4-compressed byte blob that can be read
 * from or written to `file`. SerializeToByteArray encodes each present texture as PNG or JPEG and
 * writes a header (version byte, name length, eight reserved bytes, UTF-8 name) followed by a
 * payload of two flag bytes and length-prefixed images. DeserialiseFromByteArray reads the same
 * slot order back through LoadTexture, which moves a shared running index forward. Both set
 * md5Hash from the uncompressed payload alone, so the name does not affect it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

[Serializable]
public class UGCTexturePack
{
    /// <summary>
    /// Reads the whole file and passes it to DeserialiseFromByteArray, ignoring that method's bool
    /// result. When the file is missing, the path is only logged and the textures already loaded
    /// are left as they are, because the clearing step is never reached.
    /// </summary>
    public void LoadFromFile()
    {
        if (File.Exists(this.file))
        {
            byte[] bytes = File.ReadAllBytes(this.file);
            this.DeserialiseFromByteArray(bytes);
        }
        else
        {
            UnityEngine.Debug.LogError("Could not find file to load: " + this.file);
        }
    }

    /// <summary>
    /// Writes to disk only after all textures have been encoded and compressed; exceptions from
    /// File.WriteAllBytes are not caught here.
    /// </summary>
    public void SaveToFile()
    {
        byte[] bytes = this.SerializeToByteArray();
        File.WriteAllBytes(this.file, bytes);
    }

    /// <summary>
    /// Destroys the preview image and every slot of all eight texture arrays, setting each to null
    /// so that a second call, or later null checks, skip it. ClearTextures does the same work
    /// except for previewImage.
    /// </summary>
    public void Unload()
    {
        if (this.previewImage != null)
        {
            UnityEngine.Object.DestroyImmediate(this.previewImage);
            this.previewImage = null;
        }
        // The bound of 5 matches the length of each array, and slot i is the one that bit i of the
        // serialised flag bytes refers to.
        for (int i = 0; i < 5; i++)
        {
            if (this.head[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.head[i]);
                this.head[i] = null;
            }
            if (this.normal[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.normal[i]);
                this.normal[i] = null;
            }
            if (this.angry[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.angry[i]);
                this.angry[i] = null;
            }
            if (this.blink[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.blink[i]);
                this.blink[i] = null;
            }
            if (this.dead[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.dead[i]);
                this.dead[i] = null;
            }
            if (this.wince[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.wince[i]);
                this.wince[i] = null;
            }
            if (this.pain[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.pain[i]);
                this.pain[i] = null;
            }
            if (this.body[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.body[i]);
                this.body[i] = null;
            }
        }
    }

    public void LoadThumbs()
    {
    }

    /// <summary>
    /// Tries lossless PNG first and tries JPEG only when the PNG is larger than pngSizeLimit bytes;
    /// the JPEG is kept only if it is under 90% of the PNG size. Example: a 1,000,000-byte PNG with
    /// a 850,000-byte JPEG returns the JPEG (below 900,000), but with a 950,000-byte JPEG it keeps
    /// the PNG. No format tag is written, because Texture2D.LoadImage accepts either format.
    /// </summary>
    public byte[] EncodeToPNGOrJPG(Texture2D tex, float pngSizeLimit, int jpgQuality)
    {
        byte[] png = tex.EncodeToPNG();
        if (png.Length > pngSizeLimit)
        {
            byte[] jpg = tex.EncodeToJPG(jpgQuality);
            if (jpg.Length < png.Length * 0.9f)
            {
                return jpg;
            }
        }
        return png;
    }

    /// <summary>
    /// Returns the compressed pack, or null if LZ4 reports failure or any step throws (the
    /// exception is logged). Before compression the layout is: byte 0 = 1, byte 1 = name byte
    /// count, bytes 2–9 = a zero ulong, then the name bytes, then the payload.
    /// </summary>
    public byte[] SerializeToByteArray()
    {
        byte[] result = null;
        try
        {
            // Assigns back to this.name, so the shortened name stays on the object after saving.
            if (this.name.Length > 240)
            {
                this.name = this.name.Substring(0, 240);
            }
            byte[] nameBytes = Encoding.UTF8.GetBytes(this.name);
            // The byte count, not the character count, goes into the single header byte and is
            // later used to slice the name back out.
            byte nameLength = (byte)nameBytes.Length;
            long reserved = 0L;
            // PNGs no larger than this many bytes are stored without trying JPEG.
            float pngSizeLimit = 734003.2f;
            // This is only an initial capacity, and the list grows past it for large packs.
            List<byte> data = new List<byte>(1048576);
            // These two bytes are placeholders that are overwritten with headFlags and bodyFlags
            // once every slot has been checked.
            data.Add(0);
            data.Add(0);
            // Bit i is set when head[i] is present, and that slot then writes six images in the
            // order head, normal, angry, blink, dead, wince. The other five arrays must therefore
            // also hold a texture at index i. Example: heads in slots 0 and 2 give headFlags = 1 |
            // 4 = 5 and write 12 images.
            byte headFlags = 0;
            if (this.head[0] != null)
            {
                headFlags |= 1;
                byte[] headBytes = this.EncodeToPNGOrJPG(this.head[0], pngSizeLimit, 84);
                byte[] normalBytes = this.EncodeToPNGOrJPG(this.normal[0], pngSizeLimit, 84);
                byte[] angryBytes = this.EncodeToPNGOrJPG(this.angry[0], pngSizeLimit, 84);
                byte[] blinkBytes = this.EncodeToPNGOrJPG(this.blink[0], pngSizeLimit, 84);
                byte[] deadBytes = this.EncodeToPNGOrJPG(this.dead[0], pngSizeLimit, 84);
                byte[] winceBytes = this.EncodeToPNGOrJPG(this.wince[0], pngSizeLimit, 84);
                // Each image is preceded by its byte length as a 4-byte uint in BitConverter's
                // host byte order, which LoadTexture reads back to find the image boundary.
                data.AddRange(BitConverter.GetBytes((uint)headBytes.Length));
                data.AddRange(headBytes);
                data.AddRange(BitConverter.GetBytes((uint)normalBytes.Length));
                data.AddRange(normalBytes);
                data.AddRange(BitConverter.GetBytes((uint)angryBytes.Length));
                data.AddRange(angryBytes);
                data.AddRange(BitConverter.GetBytes((uint)blinkBytes.Length));
                data.AddRange(blinkBytes);
                data.AddRange(BitConverter.GetBytes((uint)deadBytes.Length));
                data.AddRange(deadBytes);
                data.AddRange(BitConverter.GetBytes((uint)winceBytes.Length));
                data.AddRange(winceBytes);
            }
            if (this.head[1] != null)
            {
                headFlags |= 2;
                byte[] headBytes = this.EncodeToPNGOrJPG(this.head[1], pngSizeLimit, 84);
                byte[] normalBytes = this.EncodeToPNGOrJPG(this.normal[1], pngSizeLimit, 84);
                byte[] angryBytes = this.EncodeToPNGOrJPG(this.angry[1], pngSizeLimit, 84);
                byte[] blinkBytes = this.EncodeToPNGOrJPG(this.blink[1], pngSizeLimit, 84);
                byte[] deadBytes = this.EncodeToPNGOrJPG(this.dead[1], pngSizeLimit, 84);
                byte[] winceBytes = this.EncodeToPNGOrJPG(this.wince[1], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)headBytes.Length));
                data.AddRange(headBytes);
                data.AddRange(BitConverter.GetBytes((uint)normalBytes.Length));
                data.AddRange(normalBytes);
                data.AddRange(BitConverter.GetBytes((uint)angryBytes.Length));
                data.AddRange(angryBytes);
                data.AddRange(BitConverter.GetBytes((uint)blinkBytes.Length));
                data.AddRange(blinkBytes);
                data.AddRange(BitConverter.GetBytes((uint)deadBytes.Length));
                data.AddRange(deadBytes);
                data.AddRange(BitConverter.GetBytes((uint)winceBytes.Length));
                data.AddRange(winceBytes);
            }
            if (this.head[2] != null)
            {
                headFlags |= 4;
                byte[] headBytes = this.EncodeToPNGOrJPG(this.head[2], pngSizeLimit, 84);
                byte[] normalBytes = this.EncodeToPNGOrJPG(this.normal[2], pngSizeLimit, 84);
                byte[] angryBytes = this.EncodeToPNGOrJPG(this.angry[2], pngSizeLimit, 84);
                byte[] blinkBytes = this.EncodeToPNGOrJPG(this.blink[2], pngSizeLimit, 84);
                byte[] deadBytes = this.EncodeToPNGOrJPG(this.dead[2], pngSizeLimit, 84);
                byte[] winceBytes = this.EncodeToPNGOrJPG(this.wince[2], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)headBytes.Length));
                data.AddRange(headBytes);
                data.AddRange(BitConverter.GetBytes((uint)normalBytes.Length));
                data.AddRange(normalBytes);
                data.AddRange(BitConverter.GetBytes((uint)angryBytes.Length));
                data.AddRange(angryBytes);
                data.AddRange(BitConverter.GetBytes((uint)blinkBytes.Length));
                data.AddRange(blinkBytes);
                data.AddRange(BitConverter.GetBytes((uint)deadBytes.Length));
                data.AddRange(deadBytes);
                data.AddRange(BitConverter.GetBytes((uint)winceBytes.Length));
                data.AddRange(winceBytes);
            }
            if (this.head[3] != null)
            {
                headFlags |= 8;
                byte[] headBytes = this.EncodeToPNGOrJPG(this.head[3], pngSizeLimit, 84);
                byte[] normalBytes = this.EncodeToPNGOrJPG(this.normal[3], pngSizeLimit, 84);
                byte[] angryBytes = this.EncodeToPNGOrJPG(this.angry[3], pngSizeLimit, 84);
                byte[] blinkBytes = this.EncodeToPNGOrJPG(this.blink[3], pngSizeLimit, 84);
                byte[] deadBytes = this.EncodeToPNGOrJPG(this.dead[3], pngSizeLimit, 84);
                byte[] winceBytes = this.EncodeToPNGOrJPG(this.wince[3], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)headBytes.Length));
                data.AddRange(headBytes);
                data.AddRange(BitConverter.GetBytes((uint)normalBytes.Length));
                data.AddRange(normalBytes);
                data.AddRange(BitConverter.GetBytes((uint)angryBytes.Length));
                data.AddRange(angryBytes);
                data.AddRange(BitConverter.GetBytes((uint)blinkBytes.Length));
                data.AddRange(blinkBytes);
                data.AddRange(BitConverter.GetBytes((uint)deadBytes.Length));
                data.AddRange(deadBytes);
                data.AddRange(BitConverter.GetBytes((uint)winceBytes.Length));
                data.AddRange(winceBytes);
            }
            if (this.head[4] != null)
            {
                headFlags |= 16;
                byte[] headBytes = this.EncodeToPNGOrJPG(this.head[4], pngSizeLimit, 84);
                byte[] normalBytes = this.EncodeToPNGOrJPG(this.normal[4], pngSizeLimit, 84);
                byte[] angryBytes = this.EncodeToPNGOrJPG(this.angry[4], pngSizeLimit, 84);
                byte[] blinkBytes = this.EncodeToPNGOrJPG(this.blink[4], pngSizeLimit, 84);
                byte[] deadBytes = this.EncodeToPNGOrJPG(this.dead[4], pngSizeLimit, 84);
                byte[] winceBytes = this.EncodeToPNGOrJPG(this.wince[4], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)headBytes.Length));
                data.AddRange(headBytes);
                data.AddRange(BitConverter.GetBytes((uint)normalBytes.Length));
                data.AddRange(normalBytes);
                data.AddRange(BitConverter.GetBytes((uint)angryBytes.Length));
                data.AddRange(angryBytes);
                data.AddRange(BitConverter.GetBytes((uint)blinkBytes.Length));
                data.AddRange(blinkBytes);
                data.AddRange(BitConverter.GetBytes((uint)deadBytes.Length));
                data.AddRange(deadBytes);
                data.AddRange(BitConverter.GetBytes((uint)winceBytes.Length));
                data.AddRange(winceBytes);
            }
            // Uses the same bit-per-slot scheme as the heads, with one image per body slot, and
            // all body images come after all head images.
            byte bodyFlags = 0;
            if (this.body[0] != null)
            {
                bodyFlags |= 1;
                byte[] bodyBytes = this.EncodeToPNGOrJPG(this.body[0], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)bodyBytes.Length));
                data.AddRange(bodyBytes);
            }
            if (this.body[1] != null)
            {
                bodyFlags |= 2;
                byte[] bodyBytes = this.EncodeToPNGOrJPG(this.body[1], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)bodyBytes.Length));
                data.AddRange(bodyBytes);
            }
            if (this.body[2] != null)
            {
                bodyFlags |= 4;
                byte[] bodyBytes = this.EncodeToPNGOrJPG(this.body[2], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)bodyBytes.Length));
                data.AddRange(bodyBytes);
            }
            if (this.body[3] != null)
            {
                bodyFlags |= 8;
                byte[] bodyBytes = this.EncodeToPNGOrJPG(this.body[3], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)bodyBytes.Length));
                data.AddRange(bodyBytes);
            }
            if (this.body[4] != null)
            {
                bodyFlags |= 16;
                byte[] bodyBytes = this.EncodeToPNGOrJPG(this.body[4], pngSizeLimit, 84);
                data.AddRange(BitConverter.GetBytes((uint)bodyBytes.Length));
                data.AddRange(bodyBytes);
            }
            // Only now are both flag bytes known, so they replace the placeholders at the front of
            // the payload.
            data[0] = headFlags;
            data[1] = bodyFlags;
            byte[] payload = data.ToArray();
            // From here on the image bytes exist only in payload.
            data.Clear();
            data = null;
            // The 10 header bytes are version (1), name length (1) and reserved (8). Example: a
            // 4-byte name with a 1,000-byte payload gives a 1,014-byte buffer.
            byte[] uncompressed = new byte[(long)(10 + nameLength + payload.Length)];
            // This byte is read back into `version` on load.
            uncompressed[0] = 1;
            uncompressed[1] = nameLength;
            // Eight zero bytes, which the loader reads and discards.
            Array.Copy(BitConverter.GetBytes((ulong)reserved), 0, uncompressed, 2, 8);
            Array.Copy(nameBytes, 0, uncompressed, 10, nameLength);
            Array.Copy(payload, 0, uncompressed, 10 + nameLength, payload.Length);
            byte[] compressed = new byte[0];
            // md5Hash changes only when compression succeeds, and it covers the flags and images
            // but not the header, so renaming a pack leaves it the same.
            if (LZ4.compressBuffer(uncompressed, ref compressed, 9, true))
            {
                result = compressed;
                this.md5Hash = NetUtils.Md5Sum(payload, 0, -1);
            }
            UnityEngine.Debug.Log(string.Concat(new string[]
            {
                "Pre compression size: ",
                uncompressed.Length.ToString(),
                " bytes. Post compression size: ",
                compressed.Length.ToString(),
                " bytes"
            }));
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }
        return result;
    }

    /// <summary>
    /// Clears all textures before decompressing, so a corrupt input leaves the pack empty or partly
    /// filled rather than holding the old images. Returns true once every flagged slot has been
    /// read, even if some image failed to decode, because LoadTexture reports that through
    /// CustomTextureMenu and still returns a texture. Any exception, including a length check
    /// failure, is logged and gives false.
    /// </summary>
    public bool DeserialiseFromByteArray(byte[] compressedBytes)
    {
        bool result = false;
        try
        {
            this.ClearTextures();
            this.CreateThumbnailTextures();
            byte[] decompressed = new byte[0];
            if (LZ4.decompressBuffer(compressedBytes, ref decompressed, true, 0))
            {
                // The version is stored but not checked, so the layout below is assumed whatever
                // value it has.
                this.version = decompressed[0];
                byte nameLength = decompressed[1];
                // The value is discarded, but the call still throws if fewer than 10 bytes were
                // decompressed.
                BitConverter.ToUInt64(decompressed, 2);
                byte[] nameBytes = new byte[nameLength];
                Array.Copy(decompressed, 10, nameBytes, 0, nameLength);
                this.name = Encoding.UTF8.GetString(nameBytes);
                byte[] payload = null;
                // The payload is everything after the 10 header bytes and the name. Example: 1,014
                // total − 4 name − 8 − 2 = 1,000.
                long payloadLength = decompressed.Length - (long)((ulong)nameLength) - 8L - 2L;
                payload = new byte[payloadLength];
                Array.Copy(decompressed, 10 + nameLength, payload, 0L, payloadLength);
                this.md5Hash = NetUtils.Md5Sum(payload, 0, (int)payloadLength);
                // The read order below must match SerializeToByteArray exactly: heads 0–4 with six
                // images each, then bodies 0–4. Changing the order on one side misaligns every
                // later length prefix.
                byte headFlags = payload[0];
                byte bodyFlags = payload[1];
                // Starts just past the two flag bytes; each LoadTexture call moves it past one
                // length prefix and its image.
                int index = 2;
                if ((headFlags & 1) == 1)
                {
                    this.head[0] = this.LoadTexture(payload, ref index, null);
                    this.normal[0] = this.LoadTexture(payload, ref index, null);
                    this.angry[0] = this.LoadTexture(payload, ref index, null);
                    this.blink[0] = this.LoadTexture(payload, ref index, null);
                    this.dead[0] = this.LoadTexture(payload, ref index, null);
                    this.wince[0] = this.LoadTexture(payload, ref index, null);
                }
                if ((headFlags & 2) == 2)
                {
                    this.head[1] = this.LoadTexture(payload, ref index, null);
                    this.normal[1] = this.LoadTexture(payload, ref index, null);
                    this.angry[1] = this.LoadTexture(payload, ref index, null);
                    this.blink[1] = this.LoadTexture(payload, ref index, null);
                    this.dead[1] = this.LoadTexture(payload, ref index, null);
                    this.wince[1] = this.LoadTexture(payload, ref index, null);
                }
                if ((headFlags & 4) == 4)
                {
                    this.head[2] = this.LoadTexture(payload, ref index, null);
                    this.normal[2] = this.LoadTexture(payload, ref index, null);
                    this.angry[2] = this.LoadTexture(payload, ref index, null);
                    this.blink[2] = this.LoadTexture(payload, ref index, null);
                    this.dead[2] = this.LoadTexture(payload, ref index, null);
                    this.wince[2] = this.LoadTexture(payload, ref index, null);
                }
                if ((headFlags & 8) == 8)
                {
                    this.head[3] = this.LoadTexture(payload, ref index, null);
                    this.normal[3] = this.LoadTexture(payload, ref index, null);
                    this.angry[3] = this.LoadTexture(payload, ref index, null);
                    this.blink[3] = this.LoadTexture(payload, ref index, null);
                    this.dead[3] = this.LoadTexture(payload, ref index, null);
                    this.wince[3] = this.LoadTexture(payload, ref index, null);
                }
                if ((headFlags & 16) == 16)
                {
                    this.head[4] = this.LoadTexture(payload, ref index, null);
                    this.normal[4] = this.LoadTexture(payload, ref index, null);
                    this.angry[4] = this.LoadTexture(payload, ref index, null);
                    this.blink[4] = this.LoadTexture(payload, ref index, null);
                    this.dead[4] = this.LoadTexture(payload, ref index, null);
                    this.wince[4] = this.LoadTexture(payload, ref index, null);
                }
                if ((bodyFlags & 1) == 1)
                {
                    this.body[0] = this.LoadTexture(payload, ref index, null);
                }
                if ((bodyFlags & 2) == 2)
                {
                    this.body[1] = this.LoadTexture(payload, ref index, null);
                }
                if ((bodyFlags & 4) == 4)
                {
                    this.body[2] = this.LoadTexture(payload, ref index, null);
                }
                if ((bodyFlags & 8) == 8)
                {
                    this.body[3] = this.LoadTexture(payload, ref index, null);
                }
                if ((bodyFlags & 16) == 16)
                {
                    this.body[4] = this.LoadTexture(payload, ref index, null);
                }
                result = true;
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }
        return result;
    }

    /// <summary>
    /// Reads a 4-byte length at index, checks it against the bytes that remain, copies the image
    /// and decodes it with LoadImage, which resizes the 2×2 placeholder to the image's size. When
    /// thumb is given, it also fills a 64×64 thumbnail by bilinear sampling at pixel centres.
    /// </summary>
    private Texture2D LoadTexture(byte[] bytes, ref int index, Texture2D thumb = null)
    {
        Texture2D texture = new Texture2D(2, 2);
        uint length = BitConverter.ToUInt32(bytes, index);
        index += 4;
        // Compares against the bytes left after the prefix. Example: with 100 bytes and index 6, a
        // length of 95 is more than 94 and throws. BitConverter.ToUInt32 has already thrown if
        // fewer than four bytes remained.
        if (length > (ulong)(bytes.Length - (long)index))
        {
            throw new InvalidDataException("Texture length exceeds remaining pack data");
        }
        byte[] imageBytes = new byte[length];
        Array.Copy(bytes, index, imageBytes, 0L, (long)((ulong)length));
        if (!texture.LoadImage(imageBytes, true))
        {
            CustomTextureMenu.DisplayError("Failed to load Head texture", false);
        }
        else if (thumb != null)
        {
            Color[] pixels = new Color[4096];
            for (int i = 0; i < 64; i++)
            {
                for (int j = 0; j < 64; j++)
                {
                    // The u and v values run from 0.5/64 ≈ 0.008 to 63.5/64 ≈ 0.992, and j*64+i
                    // fills row j, column i.
                    pixels[j * 64 + i] = texture.GetPixelBilinear((i + 0.5f) * ThumbScale, (j + 0.5f) * ThumbScale);
                }
            }
            thumb.SetPixels(pixels, 0);
        }
        // Moves forward even when decoding failed, so the next length prefix is still read from
        // the right place.
        index += (int)length;
        return texture;
    }

    /// <summary>
    /// Frees every slot of all eight texture arrays and sets each to null, but leaves previewImage
    /// alone, unlike Unload.
    /// </summary>
    public void ClearTextures()
    {
        for (int i = 0; i < 5; i++)
        {
            if (this.head[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.head[i]);
                this.head[i] = null;
            }
            if (this.normal[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.normal[i]);
                this.normal[i] = null;
            }
            if (this.angry[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.angry[i]);
                this.angry[i] = null;
            }
            if (this.blink[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.blink[i]);
                this.blink[i] = null;
            }
            if (this.dead[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.dead[i]);
                this.dead[i] = null;
            }
            if (this.wince[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.wince[i]);
                this.wince[i] = null;
            }
            if (this.pain[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.pain[i]);
                this.pain[i] = null;
            }
            if (this.body[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.body[i]);
                this.body[i] = null;
            }
        }
    }

    public void CreateThumbnailTextures()
    {
    }

    /// <summary>
    /// Stored as UTF-8 with a one-byte length, and cut to 240 characters when saved.
    /// </summary>
    public string name;

    /// <summary>
    /// MD5 of the uncompressed payload, set after a successful save or any load that gets past
    /// decompression.
    /// </summary>
    public string md5Hash;

    /// <summary>
    /// Header byte taken from the last loaded blob.
    /// </summary>
    public byte version;

    /// <summary>
    /// Path used by LoadFromFile and SaveToFile.
    /// </summary>
    public string file;

    /// <summary>
    /// Index i across head, normal, angry, blink, dead and wince forms one head set, which is
    /// serialised when head[i] is not null.
    /// </summary>
    public Texture2D[] head = new Texture2D[5];
    public Texture2D[] normal = new Texture2D[5];
    public Texture2D[] angry = new Texture2D[5];
    public Texture2D[] blink = new Texture2D[5];
    public Texture2D[] dead = new Texture2D[5];
    public Texture2D[] wince = new Texture2D[5];
    /// <summary>
    /// Freed by ClearTextures and Unload but neither written nor read by the serialiser.
    /// </summary>
    public Texture2D[] pain = new Texture2D[5];

    /// <summary>
    /// Bit i of the body flag byte marks body[i].
    /// </summary>
    public Texture2D[] body = new Texture2D[5];

    /// <summary>
    /// Destroyed by Unload only; it is not part of the serialised data.
    /// </summary>
    public Texture2D previewImage;

    public ulong steamId;

    public bool loadedTextures;

    public bool loadedThumbs;

    /// <summary>
    /// Equal to 1/64, so it maps the 64 thumbnail columns and rows onto the 0–1 texture coordinate
    /// range.
    /// </summary>
    private const float ThumbScale = 0.015625f;
}
