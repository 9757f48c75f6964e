// Stand-in for the Unity engine (not Unity): the object tree, components and the player loop that
// the scripts rely on, driven by the Player host. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject Original, Transform Parent)
        {
            var Map = new Dictionary<Object, Object>();
            // The copies keep the original names, unlike Unity, whose Instantiate adds "(Clone)"
            // to the name of the top copied object.
            var Copy = Original.CopyTree(Map);
            foreach (var Pair in Map)
                if (Pair.Value is Component Cloned)
                    Cloned.AfterClone(Source => Source is Object O && Map.TryGetValue(O, out var Mapped) ? Mapped : Source);
            Copy.transform.SetParent(Parent);
            PlayerLoop.Awaken(Copy);
            return Copy;
        }

        /// <summary>Deferred to the end of the frame's Update or LateUpdate; the object stays a child until then.</summary>
        public static void Destroy(Object Target)
        {
            // Only a GameObject is queued; any other Object, a component included, is left as it
            // is, unlike Unity, which also destroys single components.
            if (Target is GameObject Go) PlayerLoop.Doomed.Add(Go);
        }

        public override string ToString() { return name; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        bool Active = true;
        internal bool Destroyed;
        public Transform transform { get; private set; }
        public override string name { get; set; }

        public GameObject(string Name = "GameObject", params Type[] ComponentTypes)
        {
            name = Name;
            transform = ComponentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            PlayerLoop.Roots.Add(this);
            foreach (var ComponentType in ComponentTypes.Where(T => !typeof(Transform).IsAssignableFrom(T)))
                AddComponent(ComponentType);
        }

        GameObject() { }

        void Attach(Component Part)
        {
            Part.Owner = this;
            Components.Add(Part);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type ComponentType)
        {
            var Part = (Component)Activator.CreateInstance(ComponentType, true);
            Attach(Part);
            if (PlayerLoop.Loaded && activeInHierarchy) PlayerLoop.Awaken(this);
            return Part;
        }

        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }
        public IEnumerable<Component> GetComponents() { return Components.ToArray(); }

        public bool activeSelf { get { return Active; } }
        public bool activeInHierarchy { get { return Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool Value)
        {
            Active = Value;
            if (Value && PlayerLoop.Loaded && activeInHierarchy) PlayerLoop.Awaken(this);
        }

        /// <summary>Finds an active object by name among the scene's objects.</summary>
        public static GameObject Find(string Name)
        {
            // A name containing a slash is compared whole here, unlike Unity, which follows it as
            // a path down the hierarchy.
            return PlayerLoop.AllObjects().FirstOrDefault(Go => Go.name == Name && Go.activeInHierarchy);
        }

        internal GameObject CopyTree(Dictionary<Object, Object> Map)
        {
            var Copy = new GameObject { name = name, Active = Active };
            Map[this] = Copy;
            foreach (var Part in Components)
            {
                var Cloned = Part.Clone();
                Map[Part] = Cloned;
                Copy.Attach(Cloned);
                if (Part is Transform) Copy.transform = (Transform)Cloned;
            }
            foreach (Transform Child in transform)
                Child.gameObject.CopyTree(Map).transform.SetParent(Copy.transform);
            return Copy;
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;
        internal bool Awoken, Started;
        public GameObject gameObject { get { return Owner; } }
        public Transform transform { get { return Owner.transform; } }
        public override string name { get { return Owner.name; } set { Owner.name = value; } }
        public T GetComponent<T>() { return Owner.GetComponent<T>(); }

        internal Component Clone()
        {
            // MemberwiseClone copies every field, private and non-serialized ones too, and the
            // copy shares list and array instances with the original except the Object arrays
            // AfterClone replaces; Unity copies serialized fields only, into new collections.
            var Copy = (Component)MemberwiseClone();
            Copy.Awoken = Copy.Started = false;
            Copy.OnCloned();
            return Copy;
        }

        /// <summary>Lets a copied stand-in component drop the state it must not share with the original.</summary>
        internal virtual void OnCloned()
        {
        }

        /// <summary>
        /// Points the copy's references to objects of the copied tree at their copies, as the engine
        /// does for serialized references; stand-in components also copy their own state.
        /// </summary>
        internal virtual void AfterClone(Func<object, object> Remap)
        {
            if (!(this is MonoBehaviour)) return;
            for (var Type = GetType(); Type != typeof(MonoBehaviour); Type = Type.BaseType)
            {
                foreach (var Field in Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var Value = Field.GetValue(this);
                    // Only Object and Object array fields are remapped, unlike Unity, which also
                    // remaps references inside serialized lists and nested serializable classes.
                    if (Value is Object)
                        Field.SetValue(this, Remap(Value));
                    else if (Value is Object[] Items)
                    {
                        var Copy = (Object[])Items.Clone();
                        for (var I = 0; I < Copy.Length; I++) Copy[I] = (Object)Remap(Copy[I]);
                        Field.SetValue(this, Copy);
                    }
                }
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Transform Parent;
        List<Transform> Children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return Parent; } set { SetParent(value); } }
        public int childCount { get { return Children.Count; } }
        public Transform GetChild(int Index) { return Children[Index]; }
        public IEnumerator GetEnumerator() { return Children.ToArray().GetEnumerator(); }

        public void SetParent(Transform NewParent)
        {
            if (Parent != null) Parent.Children.Remove(this);
            else PlayerLoop.Roots.Remove(gameObject);
            // Local position, rotation and scale are kept, so the world position follows the new
            // parent, unlike Unity's SetParent, which keeps the world position by default.
            Parent = NewParent;
            if (Parent != null) Parent.Children.Add(this);
            else PlayerLoop.Roots.Add(gameObject);
        }

        public int GetSiblingIndex() { return Parent == null ? PlayerLoop.Roots.IndexOf(gameObject) : Parent.Children.IndexOf(this); }

        public void SetSiblingIndex(int Index)
        {
            if (Parent == null) return;
            Parent.Children.Remove(this);
            Parent.Children.Insert(Math.Max(0, Math.Min(Index, Parent.Children.Count)), this);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        internal override void OnCloned()
        {
            Parent = null;
            Children = new List<Transform>();
        }

        public Quaternion rotation
        {
            get { return Parent == null ? localRotation : Parent.rotation * localRotation; }
            set { localRotation = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

        public Vector3 position
        {
            get { return Parent == null ? localPosition : Parent.TransformPoint(localPosition); }
            set { localPosition = Parent == null ? value : Parent.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Only this transform's own localScale is applied, not that of its ancestors, whereas
        /// Unity uses the scale of the whole chain; position and InverseTransformPoint inherit
        /// this.
        /// </summary>
        public Vector3 TransformPoint(Vector3 Point) { return position + rotation * Vector3.Scale(localScale, Point); }

        public Vector3 InverseTransformPoint(Vector3 Point)
        {
            var Local = Quaternion.Inverse(rotation) * (Point - position);
            return new Vector3(Local.x / localScale.x, Local.y / localScale.y, Local.z / localScale.z);
        }

        public void Translate(Vector3 Translation, Space RelativeTo = Space.Self)
        {
            position += RelativeTo == Space.Self ? rotation * Translation : Translation;
        }

        public void Translate(float X, float Y, float Z) { Translate(new Vector3(X, Y, Z)); }

        public void Rotate(float XAngle, float YAngle, float ZAngle, Space RelativeTo = Space.Self)
        {
            var Turn = Quaternion.Euler(XAngle, YAngle, ZAngle);
            rotation = RelativeTo == Space.Self ? rotation * Turn : Turn * rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax = Vector2.one, anchoredPosition, sizeDelta, pivot = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var Offset = value - offsetMin;
                sizeDelta -= Offset;
                anchoredPosition += Vector2.Scale(Offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var Offset = value - offsetMax;
                sizeDelta += Offset;
                anchoredPosition += Vector2.Scale(Offset, pivot);
            }
        }

        /// <summary>The size this rect gets from its anchors inside the parent's rect, the screen at the top.</summary>
        public Rect rect
        {
            get
            {
                var Outer = parent is RectTransform Up ? new Vector2(Up.rect.width, Up.rect.height) : new Vector2(Screen.width, Screen.height);
                var Size = Vector2.Scale(Outer, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Size.x * pivot.x, -Size.y * pivot.y, Size.x, Size.y);
            }
        }
    }

    /// <summary>
    /// The frame loop the host drives: Awake when a component first becomes active, Start before
    /// its first Update, then Update and LateUpdate of the enabled components of active objects,
    /// each followed by the destroys deferred during it. A script's exception is logged and the frame goes on.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<GameObject> Doomed = new List<GameObject>();
        internal static bool Loaded;
        public static bool QuitRequested;

        internal static IEnumerable<GameObject> AllObjects()
        {
            return Roots.ToArray().SelectMany(Tree);
        }

        static IEnumerable<GameObject> Tree(GameObject Top)
        {
            yield return Top;
            foreach (Transform Child in Top.transform)
                foreach (var Below in Tree(Child.gameObject)) yield return Below;
        }

        static IEnumerable<Component> ActiveComponents()
        {
            return AllObjects().Where(Go => Go.activeInHierarchy && !Go.Destroyed).SelectMany(Go => Go.GetComponents()).ToList();
        }

        /// <summary>The scene is loaded: every active component gets its Awake.</summary>
        public static void Load()
        {
            Loaded = true;
            foreach (var Root in Roots.ToArray()) Awaken(Root);
        }

        internal static void Awaken(GameObject Top)
        {
            if (!Loaded) return;
            foreach (var Part in Tree(Top).Where(Go => Go.activeInHierarchy).SelectMany(Go => Go.GetComponents()).ToList())
            {
                if (Part.Awoken) continue;
                Part.Awoken = true;
                Call(Part, "Awake");
            }
        }

        public static void Frame(float DeltaTime)
        {
            Time.deltaTime = DeltaTime;
            foreach (var Part in ActiveComponents().OfType<Behaviour>().Where(B => B.enabled && !B.Started))
            {
                if (!Part.gameObject.activeInHierarchy) continue;
                Part.Started = true;
                Call(Part, "Start");
            }
            foreach (var Phase in new[] { "Update", "LateUpdate" })
            {
                foreach (var Part in ActiveComponents().OfType<Behaviour>().Where(B => B.enabled && B.Started && B.gameObject.activeInHierarchy))
                    Call(Part, Phase);
                DestroyDoomed();
            }
            Input.EndFrame();
        }

        /// <summary>Objects destroyed during the frame's Update go before its LateUpdate, the rest at its end.</summary>
        static void DestroyDoomed()
        {
            foreach (var Go in Doomed.ToArray())
            {
                // A destroyed object still compares unequal to null here, unlike Unity, whose
                // equality operator makes destroyed objects equal to null.
                Go.Destroyed = true;
                if (Go.transform.parent != null) Go.transform.SetParent(null);
                Roots.Remove(Go);
            }
            Doomed.Clear();
        }

        static readonly Dictionary<Tuple<Type, string>, MethodInfo> Methods = new Dictionary<Tuple<Type, string>, MethodInfo>();

        /// <summary>
        /// The loop here passes Awake, Start, Update and LateUpdate; it sends no OnEnable,
        /// OnDisable or OnDestroy, which Unity does.
        /// </summary>
        internal static void Call(Component Part, string Name)
        {
            var Key = Tuple.Create(Part.GetType(), Name);
            if (!Methods.TryGetValue(Key, out var Method))
            {
                for (var Type = Part.GetType(); Method == null && Type != null; Type = Type.BaseType)
                    Method = Type.GetMethod(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[Key] = Method;
            }
            if (Method == null) return;
            try
            {
                Method.Invoke(Part, null);
            }
            catch (TargetInvocationException Error)
            {
                Debug.LogException(Error.InnerException);
            }
        }
    }
}
