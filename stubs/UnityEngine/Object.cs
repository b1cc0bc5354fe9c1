// Stand-in for Unity: objects, game objects and components, with Instantiate copying a prefab.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceID = 0;
        readonly int instanceID = ++lastInstanceID;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return instanceID; }

        /// <summary>
        /// A new active object whose components are fresh instances of the original's types, with
        /// the values a prefab holds (an Image's sprite and colour) copied. Nothing here reads the
        /// parent, so it is not kept.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            foreach (Component c in original.components)
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.CopyFrom(c);
                clone.AddComponent(copy);
            }
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform();
            transform.gameObject = this;
            EngineLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(new T());
        }

        /// <summary>Attaches a component the host constructed itself; it wakes when the object is active.</summary>
        public Component AddComponent(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (activeSelf) EngineLoop.Awake(component);
            return component;
        }

        public T GetComponent<T>()
        {
            if (transform is T t) return t;
            foreach (Component c in components)
                if (c is T found) return found;
            return default(T);
        }

        /// <summary>Deactivating stops the coroutines of the object's behaviours.</summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            foreach (Component c in components)
            {
                if (value) EngineLoop.Awake(c);
                else if (c is MonoBehaviour b) b.coroutines.Clear();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal virtual void CopyFrom(Component original) { }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<KeyValuePair<IEnumerator, int>> coroutines = new List<KeyValuePair<IEnumerator, int>>();

        /// <summary>Runs the routine to its first yield now; each later step runs once a frame, after Update.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (EngineLoop.Step(routine)) coroutines.Add(new KeyValuePair<IEnumerator, int>(routine, EngineLoop.frameCount));
        }
    }

    public class Transform : Component
    {
        public Vector3 localScale = Vector3.one;
        public Vector3 localPosition = Vector3.zero;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Sprite : Object { }
    public class ParticleSystem : Component { }
    public class AudioSource : Component { }
    public class Grid : Component { }
}
