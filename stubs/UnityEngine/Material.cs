// Stand-in for UnityEngine's Shader and Material, not the real engine: a shader is only a name, and
// a material holds the textures, colours and floats set on it by property name (any name is
// accepted, as no shader source says which exist).
using System.Collections.Generic;

namespace UnityEngine;

public sealed class Shader : Object
{
    /// <summary>A shader known only by its name, set with the name property.</summary>
    public Shader() { }
}

public class Material : Object
{
    private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
    private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
    private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

    public Material(Shader shader)
    {
        this.shader = shader;
    }

    /// <summary>A copy of source: its shader, name and every property.</summary>
    public Material(Material source)
    {
        shader = source.shader;
        name = source.name;
        _textures = new Dictionary<string, Texture>(source._textures);
        _colors = new Dictionary<string, Color>(source._colors);
        _floats = new Dictionary<string, float>(source._floats);
    }

    public Shader shader { get; set; }

    public void SetTexture(string name, Texture value) => _textures[name] = value;

    /// <summary>The texture set under that name, or null.</summary>
    public Texture GetTexture(string name) => _textures.TryGetValue(name, out var t) ? t : null;

    public void SetColor(string name, Color value) => _colors[name] = value;

    public void SetFloat(string name, float value) => _floats[name] = value;
}
