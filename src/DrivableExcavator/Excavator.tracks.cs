using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using BelneTro.SotfCommon;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.Rendering;

namespace DrivableExcavator;

// The tracks: the game's own belt mesh copied into frames, each with the
// belt's plate moved on by a share of one link, shown in turn by how far the
// belt has gone. The frames are built once per mesh and kept.
//
// The belt runs along the mesh's local X: two straights of length L joined
// by half circles of radius R around centres at X0 and X1, height Yc. The
// plate is found by connectivity: every connected piece that has a vertex
// outside the band around the circle stays where it is, the rest moves.
internal class TrackBelt
{
    /// <summary>
    /// Keyed by mesh instance ID; a stored null means the build failed and is not retried.
    /// </summary>
    private static readonly Dictionary<int, Mesh[]> FramesOf = new Dictionary<int, Mesh[]>();
    private readonly MeshFilter _filter;
    private readonly Mesh[] _frames;
    private readonly float _sideX, _pitchWorld, _dir;
    private float _phase;

    /// <summary>
    /// L is X1 - X0 = 2.8642; the perimeter is 2L + 2πR = 5.7284 + 2.9311 = 8.6595
    /// </summary>
    private const float L = X1 - X0;
    private const float Perimeter = 2f * L + 2f * Mathf.PI * R;

    private TrackBelt(
        MeshFilter filter, Mesh[] frames, float sideX, float pitchWorld,
        float dir)
    {
        _filter = filter;
        _frames = frames;
        _sideX = sideX;
        _pitchWorld = pitchWorld;
        _dir = dir;
    }

    // The belts of the model, one per side
    internal static List<TrackBelt> For(Transform cart, Transform model)
    {
        var belts = new List<TrackBelt>();
        if (!Plugin.TrackAnimation.Value) {
            ModLog.Trace("Excavator tracks: belts not animated "
                       + "([Tracks] Animated off)");
            return belts;
        }

        foreach (var filter in model.GetComponentsInChildren<MeshFilter>(true)) {
            Mesh mesh = filter.sharedMesh;
            // only the LOD0 belt meshes of the model are split
            if (mesh == null || !mesh.name.StartsWith("ExcavatorABottomAMesh")
                || !mesh.name.EndsWith("LOD0")) continue;
            var frames = Frames(mesh);
            if (frames == null) continue;

            Transform side = filter.transform;

            // where the belt sits across the cart and which way it runs,
            // both in the cart's own axes
            float sideX = cart.InverseTransformPoint(
                side.TransformPoint(new Vector3(0f, Yc, 1.2f))).x;
            // The sign of the cart's forward in the belt's local X decides which way the phase
            // runs.
            float chainX = side.InverseTransformDirection(cart.forward).x;
            belts.Add(new TrackBelt(
                filter, frames,
                sideX, Pitch * Mathf.Abs(side.lossyScale.x),
                chainX >= 0f ? -1f : 1f));
        }
        ModLog.Trace($"Excavator tracks: {belts.Count} belts animated");
        return belts;
    }

    // advances the belt by how far its side of the cart has travelled, in
    // links, and shows the frame for where it now stands
    internal void Run(Vector3 velocity, Vector3 spin, Transform cart, float dt)
    {
        if (_filter == null) return;

        // This side's ground speed is forward speed less yaw times lateral offset: at 0.5 rad/s
        // and 1 m out, a still cart gives -0.5 m/s here and +0.5 m/s on the other side.
        float speed = Vector3.Dot(velocity, cart.forward)
                    - Vector3.Dot(spin, cart.up) * _sideX;
        // the phase is counted in links; one whole link looks the same as none
        _phase += speed * dt * _dir / _pitchWorld;
        // Floor wraps negative phases too: -0.25 becomes 0.75.
        _phase -= Mathf.Floor(_phase);
        // Min guards a product that rounds up to the frame count.
        Mesh frame = _frames[Mathf.Min(_frames.Length - 1,
                                       (int)(_phase * _frames.Length))];
        if (frame != null && _filter.sharedMesh != frame) _filter.sharedMesh = frame;
    }

    // The frames of one mesh, built once: a failure is remembered too
    private static Mesh[] Frames(Mesh src)
    {
        int key = src.GetInstanceID();
        // a cached array is rebuilt if Unity has destroyed any of its meshes
        if (FramesOf.TryGetValue(key, out var frames)
            && (frames == null
                || Array.TrueForAll(frames, f => f != null)))
            return frames;

        var clock = Stopwatch.StartNew();
        Mesh[] made = null;
        // at least two frames, so a step is seen
        try { made = Build(src, Math.Max(2, Plugin.TrackFrames.Value)); }
        catch (Exception e) {
            Plugin.Logger.LogWarning($"Excavator tracks: belt of "
                                   + $"'{src.name}' not animated: {e.Message}");
        }
        FramesOf[key] = made;   // null is remembered too: not tried again
        if (made != null) {
            Plugin.Logger.LogInfo($"Excavator tracks: '{src.name}' belt split, "
                                 + $"{made.Length} frames made in "
                                 + $"{clock.Elapsed.TotalMilliseconds:0} ms"
                                 + " (once per mesh)");
        }
        return made;
    }

    // A GPU buffer's contents, read back whole and blocking; the buffer is
    // released afterwards
    private static byte[] ReadBack(GraphicsBuffer buffer)
    {
        // blocks the calling thread until the GPU copy is done
        var request = AsyncGPUReadback.Request(buffer);
        request.WaitForCompletion();
        if (request.hasError)
            throw new InvalidOperationException("GPU read-back failed");

        int bytes = buffer.count * buffer.stride;
        var raw = new byte[bytes];
        Marshal.Copy(request.GetDataRaw(0), raw, 0, bytes);
        buffer.Release();
        return raw;
    }

    // every vertex stream and the index buffer are read back whole
    private static Mesh[] Build(Mesh src, int count)
    {
        VertexAttributeDescriptor pos;
        int[] parent;
        int vertexCount = src.vertexCount;
        var attrs = src.GetVertexAttributes();
        int streamCount = src.vertexBufferCount;
        var raw = new byte[streamCount][];
        var stride = new int[streamCount];
        for (int s = 0; s < streamCount; s++) {
            raw[s] = ReadBack(src.GetVertexBuffer(s));
            stride[s] = src.GetVertexBufferStride(s);
        }

        byte[] indexBytes = ReadBack(src.GetIndexBuffer());
        bool wide = src.indexFormat == IndexFormat.UInt32;

        VertexAttributeDescriptor? Find(VertexAttribute a)
        { foreach (var d in attrs) if (d.attribute == a) return d;
          return null; }

        int Offset(VertexAttributeDescriptor d)
            => src.GetVertexAttributeOffset(d.attribute);

        float Position(int v, int c) => BitConverter.ToSingle(
            raw[pos.stream],
            v * stride[pos.stream] + Offset(pos) + c * 4);

        // union-find root, halving the path as it walks
        int Root(int v) { while (parent[v] != v) v = parent[v] = parent[parent[v]]; return v; }
        int Index(int i) => wide ? BitConverter.ToInt32(indexBytes, i * 4)
                                 : BitConverter.ToUInt16(indexBytes, i * 2);
        // the loop below steps through the indices three at a time
        int indexCount = indexBytes.Length / (wide ? 4 : 2);

        var found = Find(VertexAttribute.Position);
        if (found == null) throw new InvalidOperationException("no positions");
        pos = found.Value;
        if (pos.format != VertexAttributeFormat.Float32)
            throw new InvalidOperationException($"positions in {pos.format}");

        // the plate's own vertices, by connectivity: every connected piece
        // with a vertex outside the band stays where it is
        var nrm = Find(VertexAttribute.Normal);
        var tan = Find(VertexAttribute.Tangent);
        parent = new int[vertexCount];
        for (int v = 0; v < vertexCount; v++) parent[v] = v;
        // Every index triple joins its three vertices into one connected piece.
        for (int t = 0; t + 2 < indexCount; t += 3) {
            int a = Root(Index(t));
            parent[Root(Index(t + 1))] = a;
            parent[Root(Index(t + 2))] = a;
        }

        var sx = new float[vertexCount]; var off = new float[vertexCount];
        var fixedPieces = new HashSet<int>();
        for (int v = 0; v < vertexCount; v++) {
            Project(Position(v, 0), Position(v, 1), out sx[v], out off[v]);
            // one vertex outside the band is enough to fix its whole piece
            if (off[v] < BandIn || off[v] > BandOut) fixedPieces.Add(Root(v));
        }
        var plate = new List<int>();
        for (int v = 0; v < vertexCount; v++)
            if (!fixedPieces.Contains(Root(v))) plate.Add(v);
        ModLog.Trace($"Excavator tracks: '{src.name}' {plate.Count} belt "
                   + $"vertices of {vertexCount} "
                   + $"(tools/track_loop.py found 39418 on LOD0)");

        var sub = src.GetSubMesh(0);
        var frames = new Mesh[count];
        // every frame keeps the indices; each plate vertex moves along the
        // loop by its share of one link, its normal and tangent turned with it
        for (int f = 0; f < count; f++) {
            // Frame f is moved by f/count of a link: 8 frames of a 0.1858 link step 0.0232 each,
            // and frame 0 is the unmoved mesh.
            float shift = Pitch * f / count;

            var dest = new byte[streamCount][];
            // each frame starts from the original bytes, not from the previous frame
            for (int s = 0; s < streamCount; s++) dest[s] = (byte[])raw[s].Clone();

            foreach (int v in plate) {
                float s = sx[v] + shift;
                Point(s, off[v], out float x, out float y);
                int at = v * stride[pos.stream] + Offset(pos);
                // only X and Y move; Z, across the belt, is kept
                Write(dest[pos.stream], at, x);
                Write(dest[pos.stream], at + 4, y);
                // how far the loop turns between where the vertex was and
                // where it now is
                float turn = Angle(s) - Angle(sx[v]);

                if (nrm != null) {
                    var d = nrm.Value;
                    Rotate(dest[d.stream],
                           v * stride[d.stream] + Offset(d),
                           d.format, turn);
                }
                if (tan != null) {
                    var d = tan.Value;
                    Rotate(dest[d.stream],
                           v * stride[d.stream] + Offset(d),
                           d.format, turn);
                }
            }

            var m = new Mesh { name = src.name + "_belt" + f };
            m.SetVertexBufferParams(vertexCount, attrs);
            for (int s = 0; s < streamCount; s++) {
                m.InternalSetVertexBufferDataFromArray(
                    s, AsArray(dest[s]), 0, 0, vertexCount, stride[s],
                    MeshUpdateFlags.DontRecalculateBounds
                  | MeshUpdateFlags.DontValidateIndices);
            }
            m.SetIndexBufferParams(indexCount, src.indexFormat);
            m.InternalSetIndexBufferDataFromArray(
                AsArray(indexBytes), 0, 0, indexCount, wide ? 4 : 2,
                MeshUpdateFlags.DontValidateIndices);
            m.subMeshCount = 1;
            m.SetSubMesh(
                0, sub, MeshUpdateFlags.DontRecalculateBounds
                      | MeshUpdateFlags.DontValidateIndices);
            // bounds are copied because they are not recalculated
            m.bounds = src.bounds;
            // true drops the CPU copy, so the frame can no longer be read back from the mesh
            m.UploadMeshData(true);
            // kept: not unloaded with unused assets
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            frames[f] = m;
        }
        return frames;
    }

    // the loop's measured shape, in the mesh's local axes, and one link's
    // length
    private const float X0 = -1.3488f, X1 = 1.5154f, Yc = 0.4435f, R = 0.4665f, Pitch = 0.1858f;
    private const float BandIn = -0.11f, BandOut = 0.16f;

    private static Il2CppSystem.Array AsArray(byte[] bytes)
        => new Il2CppSystem.Array(new Il2CppStructArray<byte>(bytes).Pointer);

    private static void Write(byte[] b, int at, float v)
        => Buffer.BlockCopy(BitConverter.GetBytes(v), 0, b, at, 4);

    // turns a stored direction's X and Y by `turn`, in its own format
    private static void Rotate(byte[] b, int at, VertexAttributeFormat format,
                               float turn)
    {
        float ct = Mathf.Cos(turn), st = Mathf.Sin(turn);
        switch (format) {
        case VertexAttributeFormat.Float32: {
            float x = BitConverter.ToSingle(b, at), y = BitConverter.ToSingle(b, at + 4);
            Write(b, at, x * ct - y * st); Write(b, at + 4, x * st + y * ct); break; }
        case VertexAttributeFormat.Float16: {
            float x = Mathf.HalfToFloat(BitConverter.ToUInt16(b, at)), y = Mathf.HalfToFloat(BitConverter.ToUInt16(b, at + 2));
            var hx = BitConverter.GetBytes(Mathf.FloatToHalf(x * ct - y * st));
            var hy = BitConverter.GetBytes(Mathf.FloatToHalf(x * st + y * ct));
            b[at] = hx[0]; b[at + 1] = hx[1]; b[at + 2] = hy[0]; b[at + 3] = hy[1];
            break; }
        case VertexAttributeFormat.SNorm8: {
            // the stored value is the real one over 127, signed
            float x = (sbyte)b[at] / 127f, y = (sbyte)b[at + 1] / 127f;
            // the clamp keeps the rounded value within -127..127 before it is cast to a signed
            // byte
            b[at] = unchecked((byte)(sbyte)Mathf.RoundToInt(Mathf.Clamp(x * ct - y * st, -1f, 1f) * 127f));
            b[at + 1] = unchecked((byte)(sbyte)Mathf.RoundToInt(Mathf.Clamp(x * st + y * ct, -1f, 1f) * 127f));
            break; }
        default: break;     // UNorm8/16 cannot carry a sign
        }
    }

    // a point's distance along the loop and its offset off the loop's
    // circle or straight
    private static void Project(
        float x, float y, out float s, out float off)
    {
        // On the straights, the bottom runs from X0 forward and the top runs back from X1; `off`
        // is positive away from the loop.
        if (x >= X0 && x <= X1) {
            if (y < Yc) { s = x - X0; off = Yc - y - R; }
            else { s = L + Mathf.PI * R + (X1 - x); off = y - Yc - R; }
            return;
        }
        float cx = x > X1 ? X1 : X0;
        // on the caps, a point at X1 + R, height Yc, has angle 0 and s = L + πR/2 = 3.597
        float ang = Mathf.Atan2(y - Yc, x - cx), dist = Mathf.Sqrt((x - cx) * (x - cx) + (y - Yc) * (y - Yc));
        off = dist - R;
        if (x > X1) s = L + R * (ang + Mathf.PI / 2);
        else { if (ang < 0) ang += 2 * Mathf.PI; s = 2f * L + Mathf.PI * R + R * (ang - Mathf.PI / 2); }
    }

    private static void Point(float s, float off, out float x, out float y)
    {
        // s is wrapped into 0..Perimeter, negatives included, so shifted points go round the loop
        s %= Perimeter;
        if (s < 0) s += Perimeter;
        // this is the inverse of Project for the same s and off
        float ang = Angle(s), dist = R + off;
        if (s < L) { x = X0 + s; y = Yc - dist; }
        else if (s < L + Mathf.PI * R) { x = X1 + dist * Mathf.Cos(ang); y = Yc + dist * Mathf.Sin(ang); }
        else if (s < 2 * L + Mathf.PI * R) { x = X1 - (s - L - Mathf.PI * R); y = Yc + dist; }
        else { x = X0 + dist * Mathf.Cos(ang); y = Yc + dist * Mathf.Sin(ang); }
    }

    // the direction outward from the loop at a distance along it
    private static float Angle(float s)
    {
        s %= Perimeter;
        if (s < 0) s += Perimeter;
        // bottom, around the right, top, around the left
        if (s < L) return -Mathf.PI / 2;
        if (s < L + Mathf.PI * R) return -Mathf.PI / 2 + (s - L) / R;
        if (s < 2f * L + Mathf.PI * R) return Mathf.PI / 2;
        return Mathf.PI / 2 + (s - 2f * L - Mathf.PI * R) / R;
    }
}
