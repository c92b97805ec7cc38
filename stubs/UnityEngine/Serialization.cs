// Stand-in for Unity's serializer: which fields it keeps, how it fills a new component's empty fields,
// Object.Instantiate's copy of a hierarchy, and JsonUtility (done by Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        /// <summary>Public fields and [SerializeField] ones, neither static, [NonSerialized], readonly nor delegates.</summary>
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t is not null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return f;
                }
            }
        }

        private static bool IsPlainSerializable(Type t) =>
            t.IsDefined(typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string);

        private static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is null
            ? RuntimeHelpers.GetUninitializedObject(t)
            : Activator.CreateInstance(t, true);

        /// <summary>Arrays and lists empty, UnityEvents and [Serializable] classes new, and for components strings "", as Unity leaves them.</summary>
        internal static void FillDefaults(object target, bool strings, int depth = 0)
        {
            // Filling stops below depth 7, while Unity's serializer nests serializable classes
            // down to a depth of 10.
            if (depth > 7) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value is null)
                {
                    if (t == typeof(string) && strings) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                    else if (IsPlainSerializable(t)) value = New(t);
                    else continue;
                    f.SetValue(target, value);
                }
                if (value is IList list && !t.IsArray)
                {
                    foreach (object item in list) if (item is not null && IsPlainSerializable(item.GetType())) FillDefaults(item, strings, depth + 1);
                }
                else if (IsPlainSerializable(t) && !(value is UnityEventBase))
                {
                    FillDefaults(value, strings, depth + 1);
                    if (t.IsValueType) f.SetValue(target, value);
                }
            }
        }

        internal static object Clone(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string:
                    return value;
                case UnityEventBase unityEvent:
                    return unityEvent.CloneFor(map);
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Clone(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    IList newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Clone(item, map));
                    return newList;
            }
            Type t = value.GetType();
            // An object of a class without [Serializable], a Dictionary say, is handed to the
            // clone as the same reference, whereas Unity does not serialize such a field and
            // leaves the clone's value as its initializer set it.
            if (t.IsPrimitive || t.IsEnum || !IsPlainSerializable(t) && !t.IsValueType) return value;
            object result = t.IsValueType ? value : New(t);
            CopyFields(value, result, map);
            return result;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Clone(f.GetValue(from), map));
        }

        private sealed class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Fields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType)
                {
                    contract.OverrideCreator = null;
                    contract.DefaultCreator = () => New(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }
        }

        internal static readonly JsonSerializerSettings json = new() { ContractResolver = new UnityContract() };
    }

    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Any Object that is neither a GameObject nor a Component, such as a ScriptableObject,
            // also ends here and throws, where Unity clones it.
            if (source is null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<Object, Object> map = new();
            string loading = Engine.loadingScene;
            Engine.loadingScene ??= SceneManagement.SceneManager.activeName ?? "";
            GameObject clone;
            try
            {
                clone = Copy(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
                {
                    Serialization.CopyFields(pair.Key, pair.Value, map);
                }
                clone.transform.SetParent(parent, false);
                if (parent is null) clone.sceneName = SceneManagement.SceneManager.activeName;
            }
            finally
            {
                Engine.loadingScene = loading;
            }
            if (loading is null && clone.activeInHierarchy) Engine.Activate(clone.Subtree());
            return (T)map[original];
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new(source.name) { active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => c is not Transform))
            {
                Component newComponent = (Component)Activator.CreateInstance(c.GetType(), true);
                if (newComponent is Behaviour behaviour) behaviour.isEnabled = ((Behaviour)c).isEnabled;
                copy.Attach(newComponent);
                map[c] = newComponent;
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            // Newtonsoft also accepts a top-level array or bare value here, which Unity's
            // JsonUtility rejects because its JSON must represent an object.
            object result = JsonConvert.DeserializeObject(json, typeof(T), Serialization.json) ?? (typeof(T).IsValueType ? Activator.CreateInstance(typeof(T)) : null);
            if (result is not null) Serialization.FillDefaults(result, false);
            return (T)result;
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Serialization.json);
    }
}
