// Stand-in for the Unity engine (not rebuilt here): the object model the game's scripts use,
// GameObject, Component, Transform and MonoBehaviour with Unity's lifecycle and its Instantiate.
// Only the members the scripts call; the frame loop that drives it is UnityEngine.PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceID = 1;
        private readonly int instanceID = nextInstanceID++;
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>A destroyed object compares equal to null, as Unity's objects do.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return instanceID;
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) PlayerLoop.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null) go.DestroyHierarchy();
            else if (component != null) component.gameObject.RemoveComponent(component);
            else obj.destroyed = true;
        }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (component != null) go = component.gameObject;
            // Unity can also instantiate other objects, such as ScriptableObjects. This stub
            // throws for anything that is not a game object or a component.
            if (go == null) throw new ArgumentException("Only game objects and components can be instantiated");
            GameObject clone = Cloner.Clone(go);
            if (component != null) return clone.GetComponent(component.GetType());
            return clone;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Instantiate(original);
            Transform t = clone is GameObject ? ((GameObject)clone).transform : ((Component)clone).transform;
            t.position = position;
            t.rotation = rotation;
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.AllObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> AllObjects = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            AllObjects.Add(this);
            AddComponentInternal(typeof(Transform));
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active) return false;
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            PlayerLoop.HierarchyChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = AddComponentInternal(type);
            if (activeInHierarchy) PlayerLoop.Activate(component);
            return component;
        }

        internal Component AddComponentInternal(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            component.name = name;
            components.Add(component);
            return component;
        }

        internal void RemoveComponent(Component component)
        {
            if (component.destroyed) return;
            PlayerLoop.Destroyed(component, activeInHierarchy);
            components.Remove(component);
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyHierarchy();
            foreach (Component component in components.ToArray()) PlayerLoop.Destroyed(component, wasActive);
            if (transform.parent != null) transform.parent.children.Remove(transform);
            destroyed = true;
            AllObjects.Remove(this);
        }

        public T GetComponent<T>() where T : class
        {
            return GetComponent(typeof(T)) as T;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (!component.destroyed && type.IsInstanceOfType(component)) return component;
            }
            return null;
        }

        public T GetComponentInChildren<T>() where T : class
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            List<T> found = new List<T>();
            CollectComponents(found, includeInactive);
            return found.ToArray();
        }

        private void CollectComponents<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component component in components)
            {
                T match = component as T;
                if (match != null && !component.destroyed) found.Add(match);
            }
            foreach (Transform child in transform.children) child.gameObject.CollectComponents(found, includeInactive);
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour && !component.destroyed)
                {
                    received |= PlayerLoop.Invoke(component, methodName, value);
                }
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in AllObjects.ToArray())
            {
                if (go.activeInHierarchy && go.name == name) return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        public T GetComponent<T>() where T : class
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so setting it runs no OnEnable or OnDisable. Unity's enabled
        /// property runs them when its value changes.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = PlayerLoop.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = typeof(T).Name;
            return instance;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles = Vector3.zero;

        public Vector3 position
        {
            // Here the world position is only the sum of the parents' local positions. Unity's
            // also applies each parent's rotation and scale.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Quaternion rotation
        {
            // Reads and writes this transform's own angles without combining them with the
            // parents' rotation. Unity's world rotation does combine them.
            get { return Quaternion.Euler(eulerAngles); }
            set { eulerAngles = value.eulerAngles; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform == value) return;
                bool wasActive = gameObject.activeInHierarchy;
                if (parentTransform != null) parentTransform.children.Remove(this);
                // The child keeps its localPosition, so its world position moves with the new
                // parent. Unity's parent setter keeps the world position and changes localPosition
                // instead.
                parentTransform = value;
                if (value != null) value.children.Add(this);
                PlayerLoop.HierarchyChanged(gameObject, wasActive);
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    /// <summary>
    /// Instantiate: clones a hierarchy and copies serialized fields (public or [SerializeField]),
    /// pointing references inside the hierarchy at the clone's own parts.
    /// </summary>
    internal static class Cloner
    {
        public static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneStructure(original, map);
            clone.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                else if (pair.Key is Transform) CopyTransform((Transform)pair.Key, (Transform)pair.Value);
            }
            if (clone.activeInHierarchy) PlayerLoop.HierarchyChanged(clone, false);
            return clone;
        }

        private static GameObject CloneStructure(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(original.name);
            map[original] = clone;
            map[original.transform] = clone.transform;
            if (!original.activeSelf) clone.SetActive(false);
            foreach (Component component in original.components)
            {
                if (component is Transform) continue;
                map[component] = clone.AddComponentInternal(component.GetType());
            }
            foreach (Transform child in original.transform.children)
            {
                GameObject childClone = CloneStructure(child.gameObject, map);
                childClone.transform.parent = clone.transform;
            }
            return clone;
        }

        private static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.eulerAngles = from.eulerAngles;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) continue;
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized) return false;
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) return false;
            Type type = field.FieldType;
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
            return type.IsPrimitive || type.IsEnum || type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) || type.IsSerializable;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            // A null reference to a plain serializable class stays null in the clone. Unity's
            // serializer gives a new default instance for it.
            if (value == null || value is string || value.GetType().IsValueType) return value;
            Object unityObject = value as Object;
            if (unityObject != null)
            {
                Object mapped;
                return map.TryGetValue(unityObject, out mapped) ? mapped : value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            object instance = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, instance, map);
            return instance;
        }
    }
}
