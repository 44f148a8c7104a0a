// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine;

public class Object
{
    private string m_Name = string.Empty;
    internal bool m_Destroyed;

    public virtual string name { get => m_Name; set => m_Name = value; }

    // A destroyed object equals null, as in Unity.
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.m_Destroyed;
        bool bNull = b is null || b.m_Destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => base.Equals(other);
    public override int GetHashCode() => base.GetHashCode();

    public static void Destroy(Object obj) => Host.DestroyLater(obj);
    public static void DestroyObject(Object obj) => Host.DestroyLater(obj);
    public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);
    public static void DontDestroyOnLoad(Object target) => Host.Keep(target);
    public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false);

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        => Cloner.Clone(original, parent, worldPositionStays);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> m_Components = new();
    internal readonly RectTransform m_Transform = new();
    internal bool m_ActiveSelf = true;
    internal SceneData m_Scene;   // on roots: their scene, the kept roots or the assets
    internal long m_RootOrder;

    public GameObject(string name) : this(name, Host.SceneForNewRoot()) { }

    internal GameObject(string name, SceneData scene)
    {
        this.name = name;
        Attach(m_Transform);
        scene?.Add(this);
    }

    public GameObject gameObject => this;
    public Transform transform => m_Transform;
    public bool activeSelf => m_ActiveSelf;
    public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

    [Obsolete("use activeSelf or activeInHierarchy")]
    public bool active { get => activeInHierarchy; set => SetActive(value); }

    /// <summary>
    /// Turning an object off only clears the flag here, while Unity also calls OnDisable on its
    /// enabled MonoBehaviours.
    /// </summary>
    public void SetActive(bool value)
    {
        m_ActiveSelf = value;
        if (value)
        {
            Host.AwakeTree(this);
        }
    }

    public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();

    public Component GetComponent(Type type) => m_Components.Find(type.IsInstanceOfType);
    public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        foreach (Type required in type.GetCustomAttributes<RequireComponent>(true).SelectMany(require => require.m_Types))
        {
            if (GetComponent(required) == null)
            {
                AddComponent(required);
            }
        }
        Component component = (Component) Activator.CreateInstance(type, true);
        Attach(component);
        if (component is MonoBehaviour behaviour)
        {
            Host.TryAwake(behaviour);
        }
        return component;
    }

    internal void Attach(Component component)
    {
        component.m_GameObject = this;
        m_Components.Add(component);
    }

    internal GameObject Root() => m_Transform.m_Parent == null ? this : m_Transform.m_Parent.gameObject.Root();
}

public class Component : Object
{
    internal GameObject m_GameObject;

    public GameObject gameObject => m_GameObject;
    public Transform transform => m_GameObject?.transform;
    public override string name { get => m_GameObject?.name; set => m_GameObject.name = value; }
    public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
    public T[] GetComponents<T>() => m_GameObject.m_Components.OfType<T>().ToArray();

    // Depth first over active objects, as in Unity.
    public T GetComponentInChildren<T>()
    {
        if (!gameObject.activeInHierarchy)
        {
            return default;
        }
        T found = GetComponent<T>();
        for (int i = 0; found == null && i < transform.m_Children.Count; i++)
        {
            found = transform.m_Children[i].GetComponentInChildren<T>();
        }
        return found;
    }
}

public class Behaviour : Component
{
    [SerializeField] private bool m_Enabled = true;

    /// <summary>
    /// Setting enabled only stores the flag here, while Unity also calls OnEnable or OnDisable on a
    /// MonoBehaviour of an active object when the value changes.
    /// </summary>
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool m_Awoken;
    internal bool m_Started;

    public Coroutine StartCoroutine(IEnumerator routine) => Host.StartRoutine(this, routine);

    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null)
        {
            routine.m_Done = true;
        }
    }
}

public class Transform : Component, IEnumerable
{
    internal Transform m_Parent;
    internal readonly List<Transform> m_Children = new();
    [SerializeField] private Vector3 m_LocalPosition;
    [SerializeField] private Vector3 m_LocalScale = Vector3.one;

    internal Transform() { }

    public Transform parent => m_Parent;
    public int childCount => m_Children.Count;
    public Transform GetChild(int index) => m_Children[index];
    public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
    public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

    // No rotation or scale: the world position is the parent's plus the local one.
    public Vector3 position
    {
        get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
        set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
    }

    /// <summary>
    /// A root keeps its place here, because only a parent's child list is reordered, while in Unity
    /// a root moves to the front of its scene's roots.
    /// </summary>
    public void SetAsFirstSibling()
    {
        if (m_Parent != null)
        {
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(0, this);
        }
    }

    // A root made a child leaves its scene's roots; a child made a root joins its old root's scene.
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        Vector3 world = position;
        GameObject go = gameObject;
        SceneData scene = go.Root().m_Scene;
        m_Parent?.m_Children.Remove(this);
        scene?.Remove(go);
        m_Parent = parent;
        parent?.m_Children.Add(this);
        if (parent == null)
        {
            scene?.Add(go);
        }
        if (worldPositionStays)
        {
            position = world;
        }
        Host.AwakeTree(go);
    }
}

public sealed class RectTransform : Transform
{
    [SerializeField] private Vector2 m_SizeDelta = new(100f, 100f);
    [SerializeField] internal Vector2 m_Pivot = new(0.5f, 0.5f);

    internal RectTransform() { }

    // The anchors sit on the pivot, so the anchored position is the local one.
    public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
    public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    public Rect rect => new(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

    // Bottom-left, top-left, top-right, bottom-right.
    public void GetWorldCorners(Vector3[] corners)
    {
        Rect r = rect;
        Vector3 p = position;
        corners[0] = p + new Vector3(r.xMin, r.yMin, 0f);
        corners[1] = p + new Vector3(r.xMin, r.yMax, 0f);
        corners[2] = p + new Vector3(r.xMax, r.yMax, 0f);
        corners[3] = p + new Vector3(r.xMax, r.yMin, 0f);
    }
}

// Instantiate: copies a hierarchy and points every reference into the original at its copy.
internal static class Cloner
{
    public static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
    {
        if (original == null)
        {
            throw new ArgumentException("The Object you want to instantiate is null.");
        }
        GameObject source = original as GameObject ?? ((Component) (Object) original).gameObject;
        Dictionary<object, Object> map = new(ReferenceEqualityComparer.Instance);
        GameObject copy = CopyTree(source, map);
        copy.name = source.name + "(Clone)";
        foreach (KeyValuePair<object, Object> pair in map)
        {
            if (pair.Key is Component component)
            {
                CopyFields(component, (Component) pair.Value, map);
            }
        }
        if (parent != null)
        {
            copy.transform.SetParent(parent, worldPositionStays);
        }
        else
        {
            Host.SceneForNewRoot().Add(copy);
            Host.AwakeTree(copy);
        }
        return (T) map[original];
    }

    // New components through their (non-public) constructors, so field initializers run.
    private static GameObject CopyTree(GameObject source, Dictionary<object, Object> map)
    {
        GameObject copy = new(source.name, null) { m_ActiveSelf = source.m_ActiveSelf };
        map[source] = copy;
        map[source.transform] = copy.transform;
        foreach (Component component in source.m_Components)
        {
            if (component is not Transform)
            {
                Component made = (Component) Activator.CreateInstance(component.GetType(), true);
                copy.Attach(made);
                map[component] = made;
            }
        }
        foreach (Transform child in source.m_Transform.m_Children)
        {
            Transform childCopy = CopyTree(child.gameObject, map).transform;
            childCopy.m_Parent = copy.transform;
            copy.m_Transform.m_Children.Add(childCopy);
        }
        return copy;
    }

    // Public and [SerializeField] fields of the type and its bases, down to Component.
    private static void CopyFields(Component from, Component to, Dictionary<object, Object> map)
    {
        for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                {
                    // Any value that is not a Unity object, delegate, UnityEvent or generic list,
                    // such as an array or a plain class instance, goes to the clone as the same
                    // reference here. Unity gives the clone its own copy of serialized values.
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }
    }

    internal static object Remap(object value, Dictionary<object, Object> map)
    {
        switch (value)
        {
            case Object obj:
                return map.TryGetValue(obj, out Object copy) ? copy : obj;
            case Delegate call:
                return call.Target != null && map.TryGetValue(call.Target, out Object target)
                    ? Delegate.CreateDelegate(call.GetType(), target, call.Method) : call;
            case UnityEventBase unityEvent:
                return unityEvent.Copy(map);
            case IList list when value.GetType().IsGenericType:
                IList listCopy = (IList) Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    listCopy.Add(Remap(item, map));
                }
                return listCopy;
            default:
                return value;
        }
    }
}
