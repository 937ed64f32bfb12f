// Stand-in for UnityEngine's Texture and Texture2D, not the real engine: a 2D texture that holds its
// level-0 pixels on the CPU as RGBA32 bytes (rows bottom first), and stops being readable after
// Apply(..., makeNoLongerReadable: true), as Unity's. Mip levels are not kept.
using System;

namespace UnityEngine;

public enum TextureFormat
{
    RGBA32 = 4,
}

public enum TextureWrapMode
{
    Repeat = 0,
    Clamp = 1,
}

public class Texture : Object
{
    protected Texture() { }

    public int width { get; private protected set; }
    public int height { get; private protected set; }
    public TextureWrapMode wrapMode { get; set; }
}

public sealed class Texture2D : Texture
{
    private const int PixelSize = 4;   // RGBA32, the only format here
    private byte[] _data;   // null once no longer readable

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        : this(width, height, textureFormat, mipChain, false) { }

    /// <summary>linear (colour space) and mipChain are accepted and have no effect here.</summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
    {
        this.width = width;
        this.height = height;
        _data = new byte[width * height * PixelSize];
    }

    private byte[] Data => _data ?? throw new InvalidOperationException(
        $"Texture '{name}' is not readable, the texture memory can not be accessed from scripts. "
        + "You can make the texture readable in the Texture Import Settings.");

    // the byte offset of a pixel, its coordinates clamped or repeated by the wrap mode
    private int At(int x, int y)
    {
        if (wrapMode == TextureWrapMode.Clamp) { x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1); }
        else { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
        return (y * width + x) * PixelSize;
    }

    private void Put(int at, Color32 c)
    {
        byte[] d = Data;
        d[at] = c.r; d[at + 1] = c.g; d[at + 2] = c.b; d[at + 3] = c.a;
    }

    public void SetPixel(int x, int y, Color color) => Put(At(x, y), color);

    /// <summary>Every pixel, row by row from the bottom.</summary>
    public void SetPixels32(Color32[] colors)
    {
        _ = Data;   // throws once no longer readable
        for (int i = 0; i < colors.Length; i++) Put(i * PixelSize, colors[i]);
    }

    /// <summary>Fills the pixels from bytes in the texture's format.</summary>
    public void LoadRawTextureData(byte[] data)
    {
        byte[] d = Data;
        Buffer.BlockCopy(data, 0, d, 0, d.Length);
    }

    /// <summary>A copy of the pixel bytes in the texture's format.</summary>
    public byte[] GetRawTextureData() => (byte[])Data.Clone();

    public void Apply() => Apply(true, false);

    public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);

    /// <summary>Uploads the pixels; makeNoLongerReadable drops the CPU copy for good.</summary>
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
    {
        _ = Data;   // throws once no longer readable
        if (makeNoLongerReadable) _data = null;
    }
}
