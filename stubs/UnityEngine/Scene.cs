// Stand-in for the Unity engine: the scene graph's bookkeeping. Activation and the lifecycle messages
// (Awake, OnEnable, OnDisable, OnDestroy), cloning for Instantiate, destruction, and the binding of
// serialized fields that Unity does from the scene file (which does not exist here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    internal static class Scene
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private const BindingFlags InstanceAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Register(GameObject go) => objects.Add(go);
        internal static GameObject[] All() => objects.Where(g => !g.destroyed).ToArray();
        internal static void Clear() { foreach (var g in objects) g.destroyed = true; objects.Clear(); }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var g in Subtree(child.gameObject)) yield return g;
        }

        internal static HashSet<Behaviour> ActiveBehaviours(GameObject root) => new HashSet<Behaviour>(
            Subtree(root).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>())
                .Where(b => b.enabled && b.awoken));

        internal static void ApplyActivation(GameObject root, HashSet<Behaviour> before)
        {
            foreach (var go in Subtree(root).ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    foreach (var b in go.components.OfType<Behaviour>().ToArray())
                        if (before.Contains(b)) Disable(b);
                    continue;
                }
                foreach (var b in go.components.OfType<Behaviour>().ToArray())
                    if (!before.Contains(b) && go.activeInHierarchy && !b.destroyed) Wake(b);
            }
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            b.enabledCalled = true;
            Call(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (b.enabledCalled) Call(b, "OnDisable");
            b.enabledCalled = false;
            EngineLoop.StopCoroutines(b);
        }

        internal static void Call(Component c, string message, params object[] args)
        {
            var method = FindMethod(c.GetType(), message, args.Length);
            if (method != null) EngineLoop.Safely(() => method.Invoke(c, args.Length == 0 ? null : args));
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var m = t.GetMethods(InstanceAll).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameterCount && !x.IsGenericMethodDefinition);
                if (m != null) return m;
            }
            return null;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(InstanceAll))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        /// <summary>The scene holds one of these: a screen (a BaseScreen) or a singleton service (a static Instance).</summary>
        private static bool IsSceneSingleton(Type t)
        {
            if (t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins") return false;
            if (t.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null) return true;
            for (var b = t; b != null; b = b.BaseType) if (b.Name == "BaseScreen") return true;
            return false;
        }

        /// <summary>
        /// Fills the null serialized fields the way the scene file would: a screen, popup or service
        /// that the scene already holds, else a new child holding the
        /// component; a GameObject field takes a root scene object of its name where there is one; a prefab
        /// (a field named so) is made outside the scene; assets get blank placeholders.
        /// </summary>
        internal static void BindSerializedFields(Component owner)
        {
            foreach (var field in SerializedFields(owner.GetType()))
            {
                var type = field.FieldType;
                if (typeof(Object).IsAssignableFrom(type))
                {
                    if (field.GetValue(owner) is Object current && current != null) continue;
                    var value = MakeValue(owner, type, field.Name);
                    if (value != null) field.SetValue(owner, value);
                }
                else if (field.GetValue(owner) == null && type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
                    field.SetValue(owner, Array.CreateInstance(type.GetElementType(), 0));
                else if (field.GetValue(owner) == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(owner, Activator.CreateInstance(type));
                else if (field.GetValue(owner) == null && type.IsClass && !type.IsAbstract && type != typeof(string) &&
                         type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(owner, Activator.CreateInstance(type));
            }
            JoinScrollContents(owner);
        }

        /// <summary>
        /// A scroll view's content is the container beside it: a ScrollRect field named "daysScroll"
        /// (or "...ScrollRect") scrolls the Transform field "daysContainer" of the same component.
        /// </summary>
        private static void JoinScrollContents(Component owner)
        {
            var fields = SerializedFields(owner.GetType()).ToList();
            foreach (var scrollField in fields.Where(f => typeof(UI.ScrollRect).IsAssignableFrom(f.FieldType)))
            {
                var prefix = Regex.Replace(scrollField.Name, "Scroll(Rect)?$", "");
                if (prefix == scrollField.Name || !(scrollField.GetValue(owner) is UI.ScrollRect scroll) || scroll == null) continue;
                var containerField = fields.FirstOrDefault(f => typeof(Transform).IsAssignableFrom(f.FieldType) &&
                                                                f.Name.StartsWith(prefix) && f.Name.EndsWith("Container"));
                if (!(containerField?.GetValue(owner) is RectTransform container) || container == null) continue;
                container.SetParent(scroll.viewport != null ? scroll.viewport : scroll.transform, false);
                scroll.content = container;
            }
        }

        // Fields typed with an abstract UI base are bound to a concrete component.
        private static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
        {
            { typeof(UI.Graphic), typeof(UI.Image) },
            { typeof(UI.MaskableGraphic), typeof(UI.Image) },
            { typeof(UI.LayoutGroup), typeof(UI.VerticalLayoutGroup) },
            { typeof(UI.HorizontalOrVerticalLayoutGroup), typeof(UI.VerticalLayoutGroup) },
        };

        private static Object MakeValue(Component owner, Type type, string fieldName)
        {
            // A prefab is a field named so, or a list row ("...Item") that the code copies.
            var prefab = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || fieldName.EndsWith("Item");
            if (type == typeof(GameObject))
            {
                var existing = prefab ? null : objects.FirstOrDefault(g => !g.destroyed && g.inScene && g.transform.parent == null && g.name == fieldName);
                return existing ?? NewChild(owner, fieldName, prefab);
            }
            if (typeof(Transform).IsAssignableFrom(type)) return NewChild(owner, fieldName, prefab).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (Concrete.TryGetValue(type, out var concrete)) type = concrete;
                if (type.IsAbstract || type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component)) return null;
                if (!prefab && IsSceneSingleton(type))
                {
                    var existing = objects.Where(g => !g.destroyed && g.inScene).SelectMany(g => g.components)
                        .FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
                    if (existing != null) return existing;
                }
                var go = NewChild(owner, fieldName, prefab);
                return go.GetComponent(type) ?? go.AddComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
            if (type == typeof(Sprite)) return new Sprite { name = fieldName };
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = fieldName };
            return null;
        }

        private static GameObject NewChild(Component owner, string name, bool prefab)
        {
            if (owner.GetType().Assembly == typeof(Object).Assembly) name = Regex.Replace(name, "(Field|Value)$", "");
            if (prefab) return new GameObject(name, false, true);
            var go = new GameObject(name, owner.gameObject.inScene, true);
            go.transform.SetParent(owner.transform, false);
            return go;
        }

        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var sourceRoot = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var cloneRoot = CloneTree(sourceRoot, map);
            cloneRoot.name = sourceRoot.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            var before = new HashSet<Behaviour>();
            cloneRoot.inScene = parent == null || parent.gameObject.inScene;
            foreach (var g in Subtree(cloneRoot)) g.inScene = cloneRoot.inScene;
            if (parent != null) cloneRoot.transform.SetParent(parent, false);
            cloneRoot.SetActiveSilently(sourceRoot.activeSelf);
            ApplyActivation(cloneRoot, before);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            // Built inactive and outside the scene, so nothing wakes before the copy is complete.
            var copy = new GameObject(source.name, false, false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1))
            {
                var component = (Component)Activator.CreateInstance(c.GetType());
                component.gameObjectValue = copy;
                if (c is Behaviour b) ((Behaviour)component).EnabledSilently(b.enabled);
                copy.components.Add(component);
                map[c] = component;
            }
            foreach (Transform child in source.transform)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.SetActiveSilently(child.gameObject.activeSelf);
            }
            return copy;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            // A reference-type field that is not a UnityEngine.Object, a string, an array or a
            // generic list is skipped, so the clone keeps whatever its constructor set. List and
            // array items that are not mapped objects are shared, not copied. Unity's Instantiate
            // deep-copies serializable class instances.
            foreach (var field in SerializedFields(from.GetType()))
            {
                var value = field.GetValue(from);
                if (value is Object o) value = map.TryGetValue(o, out var mapped) ? mapped : o;
                else if (value is IList list && field.FieldType.IsArray)
                {
                    var array = Array.CreateInstance(field.FieldType.GetElementType(), list.Count);
                    for (var i = 0; i < list.Count; i++)
                        array.SetValue(list[i] is Object e && map.TryGetValue(e, out var m) ? m : list[i], i);
                    value = array;
                }
                else if (value is IList source && field.FieldType.IsGenericType)
                {
                    var copy = (IList)Activator.CreateInstance(field.FieldType);
                    foreach (var item in source) copy.Add(item is Object e && map.TryGetValue(e, out var m) ? m : item);
                    value = copy;
                }
                else if (value != null && !(value is string) && !field.FieldType.IsValueType) continue;
                field.SetValue(to, value);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var active = ActiveBehaviours(go);
                var tree = Subtree(go).ToArray();
                foreach (var g in tree)
                    foreach (var b in g.components.OfType<Behaviour>())
                        if (active.Contains(b)) Disable(b);
                foreach (var g in tree)
                    foreach (var b in g.components.OfType<Behaviour>().ToArray())
                        if (b.awoken) Call(b, "OnDestroy");
                go.transform.parent?.children.Remove(go.transform);
                foreach (var g in tree)
                {
                    foreach (var c in g.components) { c.destroyed = true; EngineLoop.Forget(c); }
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b.enabledCalled) Disable(b);
                    if (b.awoken) Call(b, "OnDestroy");
                }
                // Nothing here refuses a Transform, so a Transform would simply be taken out of
                // the component list. Unity will not destroy a Transform component and logs an
                // error instead.
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                EngineLoop.Forget(c);
            }
            else obj.destroyed = true;
        }

        internal static IEnumerable<Behaviour> Behaviours() =>
            objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>().ToArray());
    }
}
