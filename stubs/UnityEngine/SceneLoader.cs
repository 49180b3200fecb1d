// Stand-in for Unity's scene/prefab/asset deserialization: builds objects from the JSON files
// (Scenes/<name>.json, Resources/<path>.json) described in the project's DESIGN.md "Data".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class SceneLoader
    {
        internal static readonly JsonDocumentOptions Options =
            new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        /// <summary>One file being read: "/path" references are resolved after its hierarchy is built.</summary>
        sealed class Ctx
        {
            public List<GameObject> sceneRoots;          // scene file
            public GameObject prefabRoot;                 // prefab file
            public string file;
            public readonly List<Action> fixups = new List<Action>();
        }

        // ---- Entry points --------------------------------------------------------

        /// <summary>Builds a scene's roots (not registered, no messages yet). Missing file → empty.</summary>
        internal static List<GameObject> LoadScene(string name)
        {
            var roots = new List<GameObject>();
            string file = Path.Combine(AppContext.BaseDirectory, "Scenes", name + ".json");
            if (!File.Exists(file)) { Debug.LogError($"Scene '{name}' not found ({file})"); return roots; }
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), Options);
            var ctx = new Ctx { sceneRoots = roots, file = file };
            bool prev = GameObject.building;
            GameObject.building = true;
            try
            {
                if (doc.RootElement.TryGetProperty("objects", out JsonElement objs))
                    foreach (JsonElement node in objs.EnumerateArray()) roots.Add(BuildNode(node, null, ctx));
                foreach (Action a in ctx.fixups) a();
            }
            finally { GameObject.building = prev; }
            return roots;
        }

        /// <summary>Builds a prefab hierarchy (unregistered, no messages). A template never goes live.</summary>
        internal static GameObject BuildPrefab(JsonElement node, string path, bool template)
        {
            var ctx = new Ctx { file = path };
            bool prev = GameObject.building;
            GameObject.building = true;
            try
            {
                GameObject root = BuildNode(node, null, ctx);
                ctx.prefabRoot = root;
                root.prefabPath = path;
                if (template) MarkTemplate(root.transform);
                foreach (Action a in ctx.fixups) a();
                return root;
            }
            finally { GameObject.building = prev; }
        }

        static void MarkTemplate(Transform t)
        {
            t.gameObject.isTemplate = true;
            foreach (Transform c in t.children) MarkTemplate(c);
        }

        /// <summary>A ScriptableObject asset file: created, filled, then Awake/OnEnable.</summary>
        internal static ScriptableObject LoadAsset(JsonElement root, Type requested, string path, Action<ScriptableObject> register)
        {
            Type t = requested;
            if (root.TryGetProperty("$type", out JsonElement tn)) t = ResolveType(tn.GetString());
            if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t) || t.IsAbstract) return null;
            ScriptableObject so = ScriptableObject.Create(t);
            so.name = Path.GetFileName(path);
            register(so);
            var ctx = new Ctx { file = path };
            Fill(so, root, ctx);
            foreach (Action a in ctx.fixups) a();
            ScriptableObject.Awaken(so);
            return so;
        }

        // ---- Nodes ---------------------------------------------------------------

        static GameObject BuildNode(JsonElement node, Transform parent, Ctx ctx)
        {
            string name = node.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject";
            var go = new GameObject(name);
            if (node.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
            if (node.TryGetProperty("active", out JsonElement act)) go.m_active = act.GetBoolean();
            if (parent != null) go.transform.SetParent(parent, false);

            var claimed = new HashSet<Component>();
            if (node.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement ce in comps.EnumerateArray())
                {
                    string typeName = ce.TryGetProperty("$type", out JsonElement tn) ? tn.GetString() : null;
                    Type t = ResolveType(typeName);
                    if (t == null || !typeof(Component).IsAssignableFrom(t))
                    {
                        Debug.LogWarning($"{ctx.file}: unknown component type '{typeName}' on '{name}'");
                        continue;
                    }
                    Component c;
                    if (typeof(Transform).IsAssignableFrom(t))
                    {
                        if (t == typeof(RectTransform) && !(go.transform is RectTransform)) go.ReplaceTransformWithRect();
                        c = go.transform;
                    }
                    else
                    {
                        // Reuse one that [RequireComponent] already added for an earlier entry.
                        c = go.components.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
                    }
                    claimed.Add(c);
                    Fill(c, ce, ctx);
                }

            if (node.TryGetProperty("children", out JsonElement kids))
                foreach (JsonElement k in kids.EnumerateArray()) BuildNode(k, go.transform, ctx);
            return go;
        }

        // ---- Members -------------------------------------------------------------

        static void Fill(object target, JsonElement obj, Ctx ctx)
        {
            Type type = target.GetType();
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                if (p.Name == "$type") continue;
                FieldInfo f = SerializedField(type, p.Name);
                if (f != null)
                {
                    f.SetValue(target, Convert(p.Value, f.FieldType, ctx, v => f.SetValue(target, v)));
                    continue;
                }
                PropertyInfo prop = type.Assembly == typeof(Object).Assembly
                    ? type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance) : null;
                if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(target, Convert(p.Value, prop.PropertyType, ctx, v => prop.SetValue(target, v)));
                    continue;
                }
                Debug.LogWarning($"{ctx.file}: {type.Name} has no serialized field '{p.Name}'");
            }
        }

        /// <summary>A field Unity would serialize (public, or [SerializeField]), declared on the type or a base.</summary>
        internal static FieldInfo SerializedField(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null && IsSerialized(f)) return f;
            }
            return null;
        }

        /// <summary>
        /// Only the field's modifiers and attributes are checked here. Unity also skips fields
        /// whose type it cannot serialize, such as dictionaries or classes without [Serializable].
        /// </summary>
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        static object Convert(JsonElement el, Type t, Ctx ctx, Action<object> later)
        {
            // A JSON null leaves a plain [Serializable] class field null here. Unity's serializer
            // fills such a field with a new instance instead.
            if (el.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return el.ValueKind == JsonValueKind.String ? el.GetString() : el.GetRawText();
            if (t == typeof(bool)) return el.ValueKind == JsonValueKind.Number ? el.GetDouble() != 0 : el.GetBoolean();
            if (t.IsEnum)
                return el.ValueKind == JsonValueKind.String ? Enum.Parse(t, el.GetString(), true) : Enum.ToObject(t, el.GetInt64());
            if (t.IsPrimitive) return System.Convert.ChangeType(el.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                var arr = Array.CreateInstance(et, el.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in el.EnumerateArray())
                {
                    int idx = i++;
                    arr.SetValue(Convert(item, et, ctx, v => arr.SetValue(v, idx)), idx);
                }
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in el.EnumerateArray())
                {
                    int idx = list.Count;
                    list.Add(et.IsValueType ? Activator.CreateInstance(et) : null);
                    list[idx] = Convert(item, et, ctx, v => list[idx] = v);
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t)) return ConvertReference(el, t, ctx, later);
            // A "$type" entry swaps in a subclass here. Unity's plain field serialization keeps
            // the declared type, and only [SerializeReference] fields hold subclasses.
            if (el.TryGetProperty("$type", out JsonElement tn) && ResolveType(tn.GetString()) is Type concrete && t.IsAssignableFrom(concrete))
                t = concrete;
            object value = Activator.CreateInstance(t, true);   // struct, or [Serializable] class
            Fill(value, el, ctx);
            return value;
        }

        static object ConvertReference(JsonElement el, Type t, Ctx ctx, Action<object> later)
        {
            if (el.ValueKind == JsonValueKind.String)
            {
                string s = el.GetString();
                if (s.StartsWith("/"))
                {
                    ctx.fixups.Add(() => later(ResolvePath(s, t, ctx)));
                    return null;
                }
                return Resources.Load(s, t);
            }
            if (el.ValueKind == JsonValueKind.Object && typeof(ScriptableObject).IsAssignableFrom(t))
            {
                Type st = el.TryGetProperty("$type", out JsonElement tn) ? ResolveType(tn.GetString()) : t;
                if (st == null || !t.IsAssignableFrom(st) || st.IsAbstract) return null;
                ScriptableObject so = ScriptableObject.Create(st);
                Fill(so, el, ctx);
                ScriptableObject.Awaken(so);
                return so;
            }
            return null;
        }

        static Object ResolvePath(string path, Type t, Ctx ctx)
        {
            string rel = path.Substring(1);
            GameObject go = null;
            if (ctx.sceneRoots != null)
            {
                int slash = rel.IndexOf('/');
                string first = slash < 0 ? rel : rel.Substring(0, slash);
                GameObject root = ctx.sceneRoots.FirstOrDefault(r => r.name == first);
                go = root == null ? null : slash < 0 ? root : root.transform.Find(rel.Substring(slash + 1))?.gameObject;
            }
            else if (ctx.prefabRoot != null)
                go = rel.Length == 0 ? ctx.prefabRoot : ctx.prefabRoot.transform.Find(rel)?.gameObject;

            Object result = go == null ? null : t.IsInstanceOfType(go) ? go : go.GetComponent(t);
            if (result == null) Debug.LogWarning($"{ctx.file}: reference '{path}' ({t.Name}) not found");
            return result;
        }

        // ---- Types ---------------------------------------------------------------

        static Dictionary<string, Type> types;

        /// <summary>A type by simple name across the engine and game assemblies (Unity object types first).</summary>
        internal static Type ResolveType(string name)
        {
            if (name == null) return null;
            if (types == null || !types.ContainsKey(name))
            {
                types = new Dictionary<string, Type>();
                foreach (Assembly a in EngineLoop.GameAssemblies())
                    foreach (Type t in EngineLoop.SafeTypes(a))
                    {
                        if (t.IsNested || t.IsGenericTypeDefinition) continue;
                        if (!types.TryGetValue(t.Name, out Type old) ||
                            (!typeof(Object).IsAssignableFrom(old) && typeof(Object).IsAssignableFrom(t)))
                            types[t.Name] = t;
                    }
            }
            return types.TryGetValue(name, out Type found) ? found : null;
        }
    }
}
