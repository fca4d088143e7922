// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform and RectTransform, with Unity's lifecycle (see Engine.cs) and nothing rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool IsNull(Object _o) => _o is null || _o.destroyed;

        /// <summary>
        /// As in Unity, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object _other) => _other is Object o ? this == o : _other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object _obj)
        {
            if (IsNull(_obj))
            {
                return;
            }
            Engine.QueueDestroy(_obj);
        }

        /// <summary>
        /// There is one scene, so nothing is unloaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object _target) { }

        public static T Instantiate<T>(T _original) where T : Object => Instantiate(_original, null, true);
        public static T Instantiate<T>(T _original, Transform _parent) where T : Object => Instantiate(_original, _parent, false);
        public static T Instantiate<T>(T _original, Transform _parent, bool _worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(_original, _parent, _worldPositionStays);
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
        }
        public static Object FindObjectOfType(Type _type)
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                Component c = go.GetComponent(_type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is stored here, whereas Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer;

        public GameObject(string _name, params Type[] _components)
        {
            name = _name;
            Engine.objects.Add(this);
            bool rect = _components.Contains(typeof(RectTransform));
            Transform t = rect ? new RectTransform() : new Transform();
            Attach(t);
            foreach (Type type in _components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string _tag) => tag == _tag;

        internal void Attach(Component _c)
        {
            _c.gameObject = this;
            _c.name = name;
            components.Add(_c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type _type)
        {
            Component c = (Component)Activator.CreateInstance(_type);
            Attach(c);
            if (activeInHierarchy)
            {
                Engine.Activate(c);
            }
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type _type)
        {
            foreach (Component c in components)
            {
                if (_type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        /// <summary>
        /// Unity's GetComponentInChildren skips inactive objects by default, but this stub also
        /// searches inactive children. It checks the object itself first, then each child subtree
        /// depth first, in child order.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transform)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void SetActive(bool _value)
        {
            if (activeSelfValue == _value || destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfValue = _value;
            Engine.HierarchyChanged(this, wasActive);
        }

        /// <summary>
        /// Finds an active object by name, as Unity does.
        /// </summary>
        public static GameObject Find(string _name)
        {
            return Engine.objects.FirstOrDefault(go => go.name == _name && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type _type) => gameObject.GetComponent(_type);
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object waitingFor;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine(MonoBehaviour _owner, IEnumerator _routine) { owner = _owner; routine = _routine; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator _routine) => Engine.StartRoutine(this, _routine);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentValue;
        public int childCount => children.Count;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform _parent) => SetParent(_parent, true);
        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = _parent;
            _parent?.children.Add(this);
            if (_worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            Engine.HierarchyChanged(gameObject, wasActive);
        }

        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 _local) => position + rotation * Vector3.Scale(lossyScale, _local);
        public Vector3 InverseTransformPoint(Vector3 _world)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (_world - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void LookAt(Transform _target) => LookAt(_target.position);
        public void LookAt(Vector3 _worldPosition)
        {
            rotation = Quaternion.LookRotation(_worldPosition - position, Vector3.up);
        }
        public void Rotate(Vector3 _axis, float _angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(_angle, _axis);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// Anchors are not modelled: the anchored position is the local x and y.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>
    /// Instantiate: copies a hierarchy with its components, redirecting references that point inside
    /// it to the copies.
    /// </summary>
    static class Cloner
    {
        internal static Object Clone(Object _original, Transform _parent, bool _worldPositionStays)
        {
            GameObject source = _original is GameObject g ? g : ((Component)_original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyObjects(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, (Component)pair.Value, map);
                }
            }
            Transform root = copy.transform;
            if (_parent == null || _worldPositionStays)
            {
                root.localPosition = source.transform.position;
                root.localRotation = source.transform.rotation;
            }
            // Held inactive while parenting, so the copy wakes once, under its new parent.
            bool active = copy.activeSelfValue;
            copy.activeSelfValue = false;
            if (_parent != null)
            {
                root.SetParent(_parent, _worldPositionStays);
            }
            copy.activeSelfValue = active;
            Engine.HierarchyChanged(copy, false);
            return map[_original];
        }

        static GameObject CopyObjects(GameObject _source, Dictionary<Object, Object> _map)
        {
            bool rect = _source.transform is RectTransform;
            GameObject copy = new GameObject(_source.name + (_map.Count == 0 ? "(Clone)" : ""), rect ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.activeSelfValue = _source.activeSelfValue;
            copy.tag = _source.tag;
            copy.layer = _source.layer;
            _map[_source] = copy;
            Transform st = _source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            if (st is RectTransform srt)
            {
                ((RectTransform)ct).pivot = srt.pivot;
                ((RectTransform)ct).sizeDelta = srt.sizeDelta;
            }
            _map[st] = ct;
            foreach (Component c in _source.components.Skip(1))
            {
                Component cc = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(cc);
                if (c is Behaviour b)
                {
                    ((Behaviour)cc).enabledValue = b.enabledValue;
                }
                _map[c] = cc;
            }
            foreach (Transform child in st.children)
            {
                GameObject childCopy = CopyObjects(child.gameObject, _map);
                childCopy.transform.parentValue = ct;
                ct.children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Copies what Unity serializes: public fields and [SerializeField] ones, of the component's
        /// own classes and of the engine's.
        /// </summary>
        static void CopyFields(Component _source, Component _copy, Dictionary<Object, Object> _map)
        {
            for (Type t = _source.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engineField = t.Assembly == typeof(Object).Assembly;
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField)) || engineField;
                    if (!serialized || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.Name == "awoken" || f.Name == "started")
                    {
                        continue;
                    }
                    f.SetValue(_copy, Remap(f.GetValue(_source), _map));
                }
            }
        }

        static object Remap(object _value, Dictionary<Object, Object> _map)
        {
            switch (_value)
            {
                case Object o when _map.TryGetValue(o, out Object mapped):
                    return mapped;
                case Array a:
                    Array arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++)
                    {
                        arr.SetValue(Remap(arr.GetValue(i), _map), i);
                    }
                    return arr;
                case IList list when _value.GetType().IsGenericType:
                    IList copy = (IList)Activator.CreateInstance(_value.GetType());
                    foreach (object item in list)
                    {
                        copy.Add(Remap(item, _map));
                    }
                    return copy;
                // A plain class instance is passed through unchanged, so the original and the copy
                // share it. Unity's Instantiate gives the copy its own instance of a
                // [Serializable] class field and of such items in a list.
                default:
                    return _value;
            }
        }
    }
}
