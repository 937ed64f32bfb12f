// Stand-in for UnityEngine.Transform, not the real engine: a real parent/child hierarchy with a local
// position, rotation and scale, and the world values, points and directions computed from it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class Transform : Component, IEnumerable
{
    private Transform _parent;
    internal readonly List<Transform> Children = new();

    internal Transform(GameObject go) { Attach(go); }

    public override Transform transform => this;
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => _parent; set => SetParent(value, true); }
    public Transform root => _parent == null ? this : _parent.root;
    public int childCount => Children.Count;
    public Transform GetChild(int i) => Children[i];
    public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        Vector3 p = position, s = lossyScale;
        Quaternion r = rotation;
        _parent?.Children.Remove(this);
        _parent = parent;
        if (parent != null) { parent.Children.Add(this); Engine.Roots.Remove(gameObject); }
        else if (!gameObject.Destroyed && !Engine.Roots.Contains(gameObject)) Engine.Roots.Add(gameObject);
        if (!worldPositionStays) return;
        position = p;
        rotation = r;
        var ps = parent == null ? Vector3.one : parent.lossyScale;
        localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
    }

    public bool IsChildOf(Transform parent)
    {
        for (var t = this; t != null; t = t._parent)
            if (t == parent) return true;
        return false;
    }

    public Matrix4x4 localToWorldMatrix => _parent == null
        ? Matrix4x4.TRS(localPosition, localRotation, localScale)
        : _parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);
    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
        set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent == null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

    public Vector3 lossyScale
    {
        get
        {
            var s = _parent == null ? Vector3.one : _parent.lossyScale;
            return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
        }
    }

    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
    public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

    /// <summary>
    /// Only direct children whose name matches whole are found, so a path such as "arm/bucket"
    /// always gives null here. Unity's Transform.Find follows such a path down through the
    /// children.
    /// </summary>
    public Transform Find(string name)
    {
        foreach (var c in Children) if (c.name == name) return c;
        return null;
    }
}
