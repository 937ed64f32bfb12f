using System.Collections.Generic;
using UnityEngine;
using BelneTro.SotfCommon;
using DrivableExcavator.Logic;

namespace DrivableExcavator;

// Moves the excavator's own articulated parts. They are plain named Transforms
// under the prefab (Boom, Arm, Bucket; BoomPiston, ArmPiston, BucketPiston).
// Boom/arm/bucket pitch about X, the turret yaws about Y, and each cylinder is
// turned from its housing to aim at the moving pin it drives. Rest poses are
// captured once and every move is composed on top of them, so it is exact
// however often it runs. Where names repeat, the last "...MeshLOD0" copy found wins.
internal class ModelRig {
    private const string Prefix = "ExcavatorA";
    private const string Suffix = "MeshLOD0";

    private readonly Transform _tracks, _boom, _arm, _bucket;
    private readonly Quaternion _boomRest, _armRest, _bucketRest;
    internal readonly bool Complete;

    internal Transform Boom => _boom;
    internal Transform Arm => _arm;
    internal Transform Bucket => _bucket;
    internal Transform Tracks => _tracks;
    // The first part that swings with the turret, or null when none was found.
    internal Transform Turret => _turret.Count > 0 ? _turret[0].Item1 : null;

    //(part, position at rest, rotation at rest), relative to the turret pivot
    private readonly List<(Transform, Vector3, Quaternion)> _turret = new();
    // The bucket's end plates turn with the bucket on top of their rest orientation.
    private readonly List<(Transform, Vector3, Quaternion)> _bucketLinks = new();
    //(housing, rod, part carrying the pin, pin in that part's space, housing
    //rest rotation, rod rest position, rod length in housing space)
    private readonly List<(Transform, Transform, Transform, Vector3, Quaternion, Vector3, float)> _pistons = new();

    internal ModelRig(Transform root)
    {
        var named = new Dictionary<string, Transform>();
        foreach (var t in root.GetComponentsInChildren<Transform>(true))
            named[t.name] = t;

        Transform Part(string part) => named.TryGetValue(Prefix + part + Suffix, out var t) ? t : null;
        _tracks = Part("BottomA");
        _boom = Part("Boom");
        _arm = Part("Arm");
        _bucket = Part("Bucket");
        Complete = _tracks && _boom && _arm && _bucket;
        if (!Complete)
        {
            Plugin.Logger.LogWarning(
                $"Excavator model parts missing (tracks {(bool)_tracks}, boom {(bool)_boom}, arm {(bool)_arm}, bucket {(bool)_bucket}): its parts will not move");
            return;
        }
        _boomRest = _boom.localRotation;
        _armRest = _arm.localRotation;
        _bucketRest = _bucket.localRotation;

        foreach (var part in new[] { "MainExcavator", "Indoor", "LampAHolder", "LampA", "LampBHolder", "LampB" })
        {
            var t = Part(part);
            if (t is not null) _turret.Add((t, t.localPosition, t.localRotation));
        }
        foreach (var part in new[] { "BucketTopPivot", "BucketLowerPivot" })
        {
            var t = Part(part);
            if (t is not null) _bucketLinks.Add((t, t.localPosition, t.localRotation));
        }

        //a cylinder is a housing and a rod. The housing turns to point at the
        //moving pin; the rod slides out along its rest direction by however
        //much the distance to the pin exceeds the rod's own length.
        foreach (var (basePart, rodPart, pivot) in new[]
                 { ("BoomPistonBase", "BoomPiston", _boom),
                   ("ArmPistonBase", "ArmPiston", _arm),
                   ("BucketPistonBase", "BucketPiston", _bucket) })
        {
            var b = Part(basePart);
            var r = Part(rodPart);
            if (b is null || r is null) continue;

            var rodMesh = r.GetComponent<MeshFilter>()?.sharedMesh;
            // With no mesh the bounds are empty, both rod ends fall on the rod's origin and the
            // length is zero.
            var rodBounds = rodMesh ? rodMesh.bounds : default;
            var rodTop = r.TransformPoint(new Vector3(0f, rodBounds.min.y, 0f));
            var rodBottom = r.TransformPoint(new Vector3(0f, rodBounds.max.y, 0f));
            // Use whichever rod end lies further along the housing's up axis as the pin end.
            var aim = Vector3.Dot(rodBottom - rodTop, b.up) >= 0f ? rodBottom : rodTop;
            //the length from the rod's origin to its far end, in housing space
            var length = b.InverseTransformVector(aim - r.position).magnitude;
            // The pin is kept in the driven part's space so it follows that part as it moves.
            _pistons.Add((b, r, pivot, pivot.InverseTransformPoint(aim),
                b.localRotation, r.localPosition, length));
            ModLog.Trace($"Excavator cylinder {basePart}: rod length {length:0.00} (cylinder space), pin on {pivot.name}");
        }
        ModLog.Trace($"Excavator model rigged: {_turret.Count} turret parts, {_bucketLinks.Count} bucket links, {_pistons.Count} cylinders");
    }

    internal void Apply(Joints j)
    {
        if (!Complete) return;
        var yaw = Quaternion.AngleAxis(j.Yaw, Vector3.up);
        foreach (var (t, p, r) in _turret)
        {
            // Positions turn with the yaw too, so parts off the turret's axis orbit around it.
            t.localPosition = yaw * p;
            t.localRotation = yaw * r;
        }
        _boom.localRotation = _boomRest * Quaternion.Euler(-j.Boom, 0f, 0f);
        _arm.localRotation = _armRest * Quaternion.Euler(j.Arm, 0f, 0f);
        var bucket = Quaternion.Euler(j.Bucket, 0f, 0f);
        _bucket.localRotation = _bucketRest * bucket;
        foreach (var (t, _, r) in _bucketLinks)
            t.localRotation = r * bucket;
        // This runs after boom, arm and bucket are set, so each pin is found where this call's
        // angles put it.
        foreach (var (baseT, headT, pivotT, aimRest, baseRest, headRest, length) in _pistons)
        {
            // Reset the housing to its rest rotation first, so the aim below starts from rest each
            // time and does not build on the last call's turn.
            baseT.localRotation = baseRest;
            var target = pivotT.TransformPoint(aimRest) - baseT.position;
            baseT.rotation = Quaternion.FromToRotation(baseT.up, target) * baseT.rotation;
            headT.localPosition = headRest.normalized
                * Mathf.Max(0f, baseT.InverseTransformVector(target).magnitude - length);
        }
    }
}
