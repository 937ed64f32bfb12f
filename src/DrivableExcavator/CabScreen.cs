using BelneTro.SotfCommon;
using DrivableExcavator.Logic;
using UnityEngine;

namespace DrivableExcavator;

/// <summary>
/// The screen the driver sees, made on the cab's monitor glass from a copy of the cab's own
/// material, with our picture as its colour map and its brightness from the emissive colour.
/// When the cab has no material to copy, none is made.
/// </summary>
internal sealed class CabScreen
{
    // Placed in the cab's own space, on the glass: top-left, top-right, bottom-left and
    // bottom-right, measured on the cab.
    private static readonly Vector3 TopLeft = new(-1.254f, 1.391f, -1.409f);
    private static readonly Vector3 TopRight = new(-0.959f, 1.391f, -1.529f);
    private static readonly Vector3 BottomLeft = new(-1.183f, 0.907f, -1.216f);
    private static readonly Vector3 BottomRight = new(-0.888f, 0.903f, -1.333f);
    private const int Width = 96;
    private const int Height = 160;

    private readonly Texture2D _texture;
    private readonly Material _material;
    private readonly GameObject _quad;
    private readonly ScreenPicture _picture = new(Width, Height);
    private float _next;
    private bool _on;
    private bool _blankDone;

    private CabScreen(GameObject quad, Material material, Texture2D texture)
    {
        _quad = quad;
        _material = material;
        _texture = texture;
    }

    /// <summary>The screen on the cab's monitor, made when it is wanted and there is a monitor to make it on.</summary>
    internal static CabScreen Make(Transform cab)
    {
        if (!Plugin.ScreenOn.Value)
        {
            ModLog.Trace("Excavator cab screen: off ([Screen] Enabled)");
            return null;
        }
        // The cab's own renderer gives the material the screen is copied from.
        var monitor = cab != null ? cab.GetComponent<MeshRenderer>() : null;
        if (monitor == null || monitor.sharedMaterial == null)
        {
            Plugin.Logger.LogWarning("Excavator cab screen: the cab has no material to copy, the screen stays dark");
            return null;
        }
        var quad = new GameObject("DrivableExcavatorScreen");
        // Kept inactive while it is built, so it does not show before it has a mesh and material.
        quad.SetActive(false);
        quad.transform.SetParent(cab, false);
        quad.layer = cab.gameObject.layer;

        // The glass's normal from two of its edges, turned so that it points along negative z.
        var normal = Vector3.Cross(TopRight - TopLeft, BottomLeft - TopLeft).normalized;
        // With these corners the cross product has z of about -0.14 before normalising, so the
        // flip only matters if the corners change.
        if (normal.z > 0f)
        {
            normal = -normal;
        }
        var lift = normal * 0.004f; // off the glass, so it does not hide under it
        var ring = new[] { TopLeft + lift, TopRight + lift, BottomRight + lift, BottomLeft + lift };
        var mesh = new Mesh { name = "DrivableExcavatorScreen" };
        // The four corners twice, one pair of triangles for each side, so the screen shows
        // from both sides.
        mesh.vertices = new[] { ring[0], ring[1], ring[2], ring[3], ring[0], ring[1], ring[2], ring[3] };
        mesh.uv = new[]
        {
            // The top corners take the top of the texture, the same on both sides.
            new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0),
            new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0),
        };
        // The second pair winds the other way. Its own four vertices give RecalculateNormals a
        // separate normal per side instead of two opposite ones averaging away.
        mesh.triangles = new[]
        {
            0, 1, 2, 0, 2, 3,
            4, 6, 5, 4, 7, 6,
        };
        mesh.RecalculateNormals();
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();
        quad.AddComponent<MeshFilter>().sharedMesh = mesh;

        var texture = new Texture2D(Width, Height, TextureFormat.RGBA32, false)
        {
            name = "DrivableExcavatorScreen",
            wrapMode = TextureWrapMode.Clamp,
        };
        // A one-pixel mask map in place of the monitor's own, and no normal map, so the
        // monitor's surface does not show through the picture.
        var mask = new Texture2D(1, 1, TextureFormat.RGBA32, false, true);
        mask.SetPixel(0, 0, new Color(0f, 1f, 0f, 0.7f));
        mask.Apply();
        var material = new Material(monitor.sharedMaterial) { name = "DrivableExcavatorScreen" };
        // The picture goes into both colour map names, so whichever the shader reads shows it.
        material.SetTexture("_BaseColorMap", texture);
        material.SetTexture("_MainTex", texture);
        material.SetTexture("_MaskMap", mask);
        material.SetTexture("_NormalMap", null);
        // The picture's brightness comes from the emissive colour, which is set while the
        // screen is on.
        material.SetColor("_BaseColor", Color.white);
        material.SetFloat("_AlbedoAffectEmissive", 1f);
        material.SetFloat("_EmissiveExposureWeight", 0f);
        material.SetColor("_EmissiveColor", Color.black);
        var renderer = quad.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        quad.SetActive(true);
        var screen = new CabScreen(quad, material, texture);
        screen.Blank();
        ModLog.Trace($"Excavator cab screen made on the cab's monitor (normal {normal}, shader '{material.shader?.name}')");
        return screen;
    }

    /// <summary>True on the frames a new picture is wanted: the body is occupied, the driver is near, and the screen is switched on.</summary>
    internal bool Due(bool occupied, bool near)
    {
        // A destroyed Unity object compares equal to null, so nothing happens once the screen is
        // gone.
        if (_quad == null)
        {
            return false;
        }
        var wanted = occupied && near && Plugin.ScreenOn.Value;
        if (!wanted)
        {
            // Blanks once on leaving, or if the screen has never been blanked, not on every frame.
            if (_on || !_blankDone)
            {
                Blank();
            }
            _on = false;
            return false;
        }
        if (!_on)
        {
            _on = true;
            // Zero, so the first frame after the screen comes on draws at once.
            _next = 0f;
        }
        // The brightness can be changed while the screen is shown, without leaving and getting back in.
        _material.SetColor("_EmissiveColor", Color.white * Plugin.ScreenBrightness.Value);
        if (Time.time < _next)
        {
            return false;
        }
        // The rate is held at 0.5 or more, so there are at most two seconds between pictures. At a
        // rate of 4 the next is 0.25 seconds later.
        _next = Time.time + 1f / Mathf.Max(Plugin.ScreenRefresh.Value, 0.5f);
        return true;
    }

    /// <summary>Draws the state on the screen and puts it on the cab's monitor.</summary>
    internal void Draw(ScreenState state)
    {
        _picture.Draw(state, Plugin.ScreenScale.Value);
        Upload();
    }

    /// <summary>Clears the picture, puts it on the monitor and turns the emissive off.</summary>
    private void Blank()
    {
        _picture.Clear(ScreenPicture.Back);
        Upload();
        // After the upload, so the cleared picture is shown dark.
        _material.SetColor("_EmissiveColor", Color.black);
        _blankDone = true;
    }

    private void Upload()
    {
        // The pixels must hold Width times Height times four bytes for RGBA32: 96 × 160 × 4 =
        // 61440.
        _texture.LoadRawTextureData(_picture.Pixels);
        // No mipmaps to rebuild, as the texture was made without them.
        _texture.Apply(false);
    }
}
