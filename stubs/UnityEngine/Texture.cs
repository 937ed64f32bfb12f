// Stand-in for UnityEngine's Texture and Texture2D, not the real engine: a 2D texture that holds its
// level-0 pixels on the CPU in its format's bytes (rows bottom first), and stops being readable
// after Apply(..., makeNoLongerReadable: true), as Unity's. Mip levels are not kept.
using System;

namespace UnityEngine;

public enum TextureFormat
{
    Alpha8 = 1,
    RGB24 = 3,
    RGBA32 = 4,
    ARGB32 = 5,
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
    private readonly TextureFormat _format;
    private byte[] _data;   // null once no longer readable

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        : this(width, height, textureFormat, mipChain, false) { }

    /// <summary>linear (colour space) and mipChain are accepted and have no effect here.</summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
    {
        if (width <= 0 || height <= 0) throw new ArgumentException($"Texture2D size must be positive, not {width}x{height}");
        this.width = width;
        this.height = height;
        _format = textureFormat;
        _data = new byte[width * height * PixelSize];
    }

    /// <summary>Whether the pixels can still be read and written from scripts.</summary>
    public bool isReadable => _data != null;

    private int PixelSize => _format switch
    {
        TextureFormat.RGBA32 or TextureFormat.ARGB32 => 4,
        TextureFormat.RGB24 => 3,
        TextureFormat.Alpha8 => 1,
        _ => throw new ArgumentException($"Texture format {_format} is not supported by the stand-in"),
    };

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
        switch (_format)
        {
            case TextureFormat.RGBA32: d[at] = c.r; d[at + 1] = c.g; d[at + 2] = c.b; d[at + 3] = c.a; break;
            case TextureFormat.ARGB32: d[at] = c.a; d[at + 1] = c.r; d[at + 2] = c.g; d[at + 3] = c.b; break;
            case TextureFormat.RGB24: d[at] = c.r; d[at + 1] = c.g; d[at + 2] = c.b; break;
            default: d[at] = c.a; break;
        }
    }

    private Color32 Get(int at)
    {
        byte[] d = Data;
        return _format switch
        {
            TextureFormat.RGBA32 => new Color32(d[at], d[at + 1], d[at + 2], d[at + 3]),
            TextureFormat.ARGB32 => new Color32(d[at + 1], d[at + 2], d[at + 3], d[at]),
            TextureFormat.RGB24 => new Color32(d[at], d[at + 1], d[at + 2], 255),
            _ => new Color32(255, 255, 255, d[at]),
        };
    }

    public void SetPixel(int x, int y, Color color) => Put(At(x, y), color);

    public Color GetPixel(int x, int y) => Get(At(x, y));

    /// <summary>Every pixel, row by row from the bottom; the array must hold width × height.</summary>
    public void SetPixels32(Color32[] colors)
    {
        byte[] unused = Data;
        if (colors == null || colors.Length != width * height)
            throw new ArgumentException($"SetPixels32: the array must hold {width * height} pixels, not {colors?.Length ?? 0}");
        for (int i = 0; i < colors.Length; i++) Put(i * PixelSize, colors[i]);
    }

    public Color32[] GetPixels32()
    {
        byte[] unused = Data;
        var r = new Color32[width * height];
        for (int i = 0; i < r.Length; i++) r[i] = Get(i * PixelSize);
        return r;
    }

    /// <summary>Fills the pixels from bytes in the texture's format; too few bytes are refused.</summary>
    public void LoadRawTextureData(byte[] data)
    {
        byte[] d = Data;
        if (data == null || data.Length < d.Length)
            throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
        Buffer.BlockCopy(data, 0, d, 0, d.Length);
    }

    /// <summary>A copy of the pixel bytes in the texture's format.</summary>
    public byte[] GetRawTextureData() => (byte[])Data.Clone();

    public void Apply() => Apply(true, false);

    public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);

    /// <summary>Uploads the pixels; makeNoLongerReadable drops the CPU copy for good.</summary>
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
    {
        byte[] unused = Data;
        if (makeNoLongerReadable) _data = null;
    }
}
