// Stand-in for Unity (UnityEngine core module): objects, game objects, components and the transform
// hierarchy, with Unity's null rules and serializer defaults. Not Unity's code; written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// The minimum is dropped here; Unity keeps it but applies it only to values entered in the
    /// Inspector, so code can set a lower value in either.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public readonly int order; public DefaultExecutionOrder(int order) => this.order = order; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type type) => this.type = type; }

    public class Object
    {
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && Dead(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Takes effect at once: the object is null from here on, and a GameObject takes its
        /// components and children with it.</summary>
        public static void Destroy(Object obj)
        {
            // Unity waits until the end of the current frame before destroying, so there the
            // object still answers as alive for the rest of that frame; here it is gone before
            // Destroy returns.
            if (Dead(obj)) return;
            // Passing a Transform does nothing here; Unity also keeps the transform but logs an
            // error.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c && c is not Transform) c.gameObject.RemoveComponent(c);
            else if (obj is not Component) obj.destroyed = true;
        }

        /// <summary>Clones a GameObject with its children and components; references into the
        /// original hierarchy are pointed at the clone.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // Unity can also clone a component, copying its whole game object and returning the
            // matching component; this stub throws instead.
            var source = original as GameObject ?? throw new NotSupportedException("Instantiate takes a GameObject here");
            var map = new Dictionary<Object, Object>();
            var copy = source.CloneTree(map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            copy.transform.SetPositionAndRotation(position, rotation);
            foreach (var pair in map)
                if (pair.Value is MonoBehaviour behaviour) Serializer.Remap(behaviour, map);
            copy.activeField = source.activeSelf;
            StandIn.Sync(copy);
            return (T)(Object)copy;
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Unity calls the new asset's Awake and OnEnable; this stub only fills serialized
            // defaults and calls neither.
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            Serializer.ApplyDefaults(asset);
            return asset;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool activeField = true;
        public Transform transform { get; }
        public int layer { get; set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            StandIn.objects.Add(this);
            foreach (var type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        public bool activeSelf => activeField;
        public bool activeInHierarchy => !destroyed && activeField && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeField == value) return;
            activeField = value;
            StandIn.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(need.type) is null) AddComponent(need.type);
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Serializer.ApplyDefaults(component);
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                StandIn.Register(behaviour);
                StandIn.Sync(behaviour);
            }
            return component;
        }

        Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T found) return found;
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T t) found.Add(t);
            foreach (var child in transform.children.ToArray()) child.gameObject.Collect(found, includeInactive);
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour b) StandIn.Retire(b, true);
            components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyTree()
        {
            var tree = new List<GameObject>();
            Gather(tree);
            foreach (var go in tree)
                foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b) StandIn.Retire(b, false);
            foreach (var go in tree)
                foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b) StandIn.Retire(b, true);
            transform.parent?.children.Remove(transform);
            foreach (var go in tree)
            {
                foreach (var c in go.components) c.destroyed = true;
                go.destroyed = true;
                StandIn.objects.Remove(go);
            }
        }

        internal void Gather(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (var child in transform.children) child.gameObject.Gather(tree);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { layer = layer };
            // The clone stays inactive until it is whole, so no Awake sees it half-built.
            copy.activeField = false;
            map[this] = copy;
            map[transform] = copy.transform;
            transform.CopyPoseTo(copy.transform);
            foreach (var c in components)
            {
                if (c is Transform) continue;
                var clone = c is MonoBehaviour ? Serializer.CopySerialized(c) : c.CloneBuiltIn();
                clone.gameObject = copy;
                copy.components.Add(clone);
                if (clone is MonoBehaviour b) StandIn.Register(b);
                map[c] = clone;
            }
            foreach (var child in transform.children.ToArray())
            {
                var childCopy = child.gameObject.CloneTree(map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.activeField = child.gameObject.activeField;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        /// <summary>Built-in components copy their settings; a subclass deepens the copy where it holds a mutable array.</summary>
        internal virtual Component CloneBuiltIn() => (Component)ShallowCopy();
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour b) StandIn.Sync(b);
            }
        }
        public bool isActiveAndEnabled => enabledField && !destroyed && gameObject.activeInHierarchy;
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> frames = new();
        internal object waitingFor;
        internal float until;
        internal int yieldedFrame;
    }

    public sealed class WaitForSeconds { internal readonly float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }
    public sealed class WaitForSecondsRealtime { internal readonly float seconds; public WaitForSecondsRealtime(float seconds) => this.seconds = seconds; }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableSent, started;
        internal int creation;
        internal readonly List<Coroutine> routines = new();

        /// <summary>
        /// This stub starts the routine even when the game object is inactive; Unity logs an error
        /// and does not start it then.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine();
            coroutine.frames.Push(routine);
            // Runs at once up to its first yield, as Unity does.
            if (StandIn.Advance(coroutine)) routines.Add(coroutine);
            return coroutine;
        }

    }

    public class Transform : Component
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parentField;

        public Vector3 position
        {
            get => parentField is null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField is null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField is null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField is null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 lossyScale => parentField is null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var (p, r, s) = (position, rotation, lossyScale);
            parentField?.children.Remove(this);
            parentField = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                SetPositionAndRotation(p, r);
                var ps = newParent is null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
            }
            StandIn.Sync(gameObject);
        }

        public void SetPositionAndRotation(Vector3 worldPosition, Quaternion worldRotation)
        {
            rotation = worldRotation;
            position = worldPosition;
        }

        public void SetLocalPositionAndRotation(Vector3 local, Quaternion localRot)
        {
            localPosition = local;
            localRotation = localRot;
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentField is null ? inParent : parentField.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = parentField is null ? point : parentField.InverseTransformPoint(point);
            var local = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(position + vector) - InverseTransformPoint(position);

        public bool IsChildOf(Transform ancestor)
        {
            for (var t = this; t is not null; t = t.parentField) if (t == ancestor) return true;
            return false;
        }

        internal virtual void CopyPoseTo(Transform other)
        {
            other.localPosition = localPosition;
            other.localRotation = localRotation;
            other.localScale = localScale;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }
        /// <summary>
        /// Here the rect is always sizeDelta centred on the origin, which matches Unity only for a
        /// pivot of (0.5, 0.5) with all anchors at one point; stretched anchors or another pivot
        /// give Unity a different rect.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

        /// <summary>
        /// The size is written straight into sizeDelta, which matches Unity only while the anchors
        /// meet at one point; with stretched anchors Unity first subtracts the parent's anchored
        /// span.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);

        internal override void CopyPoseTo(Transform other)
        {
            base.CopyPoseTo(other);
            var rect = (RectTransform)other;
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = anchoredPosition;
        }
    }

    /// <summary>What Unity's serializer gives a new component or asset, and what Instantiate copies.</summary>
    static class Serializer
    {
        static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (var t = type; t is not null && t.Assembly != typeof(Serializer).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))) yield return f;
        }

        /// <summary>A null array becomes empty, a null string "", a null [Serializable] class a new one.</summary>
        internal static void ApplyDefaults(object target, int depth = 0)
        {
            foreach (var f in Serialized(target.GetType()))
            {
                if (f.GetValue(target) is not null) continue;
                var type = f.FieldType;
                if (type.IsArray) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (type == typeof(string)) f.SetValue(target, "");
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(type));
                else if (depth < 4 && type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(type))
                {
                    // Nested [Serializable] classes are created only four levels deep here;
                    // Unity's serializer goes on to a depth of ten.
                    var value = Activator.CreateInstance(type, true);
                    ApplyDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        internal static Component CopySerialized(Component source)
        {
            var copy = (Component)Activator.CreateInstance(source.GetType(), true);
            // Each field's value is assigned as it is, so the clone shares lists, arrays and
            // [Serializable] objects with the original, and fields of types Unity cannot
            // serialize, such as dictionaries, are copied too; Unity's Instantiate gives the clone
            // its own copies of serialized data and leaves unserializable fields to their
            // initializers.
            foreach (var f in Serialized(source.GetType())) f.SetValue(copy, f.GetValue(source));
            if (source is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
            return copy;
        }

        internal static void Remap(MonoBehaviour target, Dictionary<Object, Object> map)
        {
            foreach (var f in Serialized(target.GetType()))
            {
                // Only single Object fields and Object arrays are pointed at the clone here;
                // references held in a List or inside a [Serializable] class still point into the
                // original, where Unity would remap them as well.
                if (f.GetValue(target) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(target, mapped);
                else if (f.GetValue(target) is Object[] array)
                {
                    var copy = (Object[])array.Clone();
                    for (var i = 0; i < copy.Length; i++) if (copy[i] is not null && map.TryGetValue(copy[i], out var m)) copy[i] = m;
                    f.SetValue(target, copy);
                }
            }
        }
    }
}
