// Stand-in for UnityEngine's MeshFilter, Renderer and MeshRenderer, not the real engine: what a
// visible part holds, with nothing drawn.
namespace UnityEngine;

public sealed class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }
    public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public Material sharedMaterial { get; set; }
    public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    public Bounds bounds => GetComponent<MeshFilter>()?.sharedMesh is Mesh m && m != null
        ? new Bounds(transform.TransformPoint(m.bounds.center), Vector3.Scale(m.bounds.size, transform.lossyScale))
        : new Bounds(transform.position, Vector3.zero);
}

public sealed class MeshRenderer : Renderer { }
