// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, Transform): called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using Num = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        internal bool destroyed;

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives the name alone; Unity's Object.ToString adds the type in parentheses, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        public static T FindAnyObjectByType<T>() where T : Object
        {
            // Inactive objects, and the components on them, are searched too; Unity's
            // FindAnyObjectByType skips them unless asked to include inactive objects.
            foreach (Scene scene in SceneManager.LoadedScenes)
                foreach (GameObject go in scene.AllObjects())
                {
                    if (typeof(T) == typeof(GameObject))
                        return go as T;
                    T found = go.GetComponent<T>();
                    if (found != null)
                        return found;
                }
            return null;
        }

    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownScene;
        bool activeSelf0 = true;

        public GameObject(string name)
        {
            this.name = name;
            ownScene = SceneManager.SceneForNewObjects();
            ownScene.data.roots.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        /// <summary>
        /// Any number is stored here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here; Unity throws a UnityException when the tag is not defined
        /// in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelf0;
        public bool activeInHierarchy => activeSelf0 && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => transform.root.gameObject.ownScene;
        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            if (value == activeSelf0)
                return;
            bool wasActive = activeInHierarchy;
            activeSelf0 = value;
            if (activeInHierarchy != wasActive)
                Lifecycle.ActiveChanged(this, activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Lifecycle.Created(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed)
                    return t;
            return null;
        }

        public T[] GetComponents<T>() where T : class => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() where T : class => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found) where T : class
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Component c in go.components)
                if (c is T t && !c.destroyed)
                    found.Add(t);
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, found);
        }

        /// <summary>
        /// Every primitive type gets the same two-triangle quad mesh and no collider; Unity gives
        /// each type its own shape and a matching collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
            mesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
            go.AddComponent<MeshFilter>().mesh = mesh;
            go.AddComponent<MeshRenderer>();
            return go;
        }

        internal void DestroyNow()
        {
            if (destroyed)
                return;
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.DestroyNow();
            if (activeInHierarchy)
                Lifecycle.ActiveChanged(this, false);
            foreach (Component c in components.ToArray())
                c.DestroyNow();
            destroyed = true;
            if (transform.parent != null)
                transform.parent.children.Remove(transform);
            ownScene.data?.roots.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : class => gameObject.GetComponentsInChildren<T>();

        internal virtual void DestroyNow()
        {
            if (destroyed)
                return;
            Lifecycle.Destroyed(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool enabled0 = true;

        public bool enabled
        {
            get => enabled0;
            set
            {
                if (value == enabled0)
                    return;
                enabled0 = value;
                if (gameObject.activeInHierarchy && Lifecycle.HasAwoken(this))
                    Lifecycle.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabled0 && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parent0;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parent0;
            set => SetParent(value, true);
        }

        public Transform root => parent0 == null ? this : parent0.root;
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        /// <summary>
        /// Enumerates a copy of the child list, so reparenting children inside a foreach still
        /// visits each one; Unity's enumerator reads the live list by index, so removing children
        /// while iterating skips some.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;

            if (parent0 != null)
                parent0.children.Remove(this);
            else
                gameObject.ownScene.data?.roots.Remove(gameObject);

            parent0 = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            else
            {
                // A child detached to the root joins the scene being built or the active scene; in
                // Unity it stays in the scene it was already in.
                gameObject.ownScene = SceneManager.SceneForNewObjects();
                gameObject.ownScene.data.roots.Add(gameObject);
            }

            if (worldPositionStays)
            {
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
                rotation = worldRotation;
                position = worldPosition;
            }

            if (gameObject.activeInHierarchy != wasActive)
                Lifecycle.ActiveChanged(gameObject, gameObject.activeInHierarchy);
        }

        internal Num.Matrix4x4 LocalMatrix =>
            Num.Matrix4x4.CreateScale(localScale.ToNumerics())
            * Num.Matrix4x4.CreateFromQuaternion(localRotation.ToNumerics())
            * Num.Matrix4x4.CreateTranslation(localPosition.ToNumerics());

        /// <summary>Row-vector form (System.Numerics): a point p maps to p * WorldMatrix.</summary>
        internal Num.Matrix4x4 WorldMatrix => parent0 == null ? LocalMatrix : LocalMatrix * parent0.WorldMatrix;

        public Vector3 position
        {
            get => parent0 == null ? localPosition : parent0.TransformPoint(localPosition);
            set => localPosition = parent0 == null ? value : parent0.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent0 == null ? localRotation : parent0.rotation * localRotation;
            set => localRotation = parent0 == null ? value : Quaternion.Inverse(parent0.rotation) * value;
        }

        public Vector3 lossyScale => parent0 == null ? localScale : Vector3.Scale(parent0.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 point) => Vector3.From(Num.Vector3.Transform(point.ToNumerics(), WorldMatrix));

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Num.Matrix4x4.Invert(WorldMatrix, out Num.Matrix4x4 inverse);
            return Vector3.From(Num.Vector3.Transform(point.ToNumerics(), inverse));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The tooltip text is dropped here; Unity's attribute keeps it in a tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
