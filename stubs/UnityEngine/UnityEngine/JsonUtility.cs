// Stand-in for the Unity engine's JsonUtility, handed on to Newtonsoft.Json (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Fields only: public ones and [SerializeField] private ones, not [NonSerialized]; enums as
    /// numbers; a null string is written as "" (as the engine does).
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj)
        {
            if (obj == null)
                return string.Empty;
            return JsonConvert.SerializeObject(obj, Formatting.None, s_Settings);
        }

        // Fills only the fields present in the text; trailing NUL characters are ignored.
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
                throw new ArgumentNullException("objectToOverwrite");
            if (json == null)
                throw new ArgumentNullException("json");
            JsonConvert.PopulateObject(json.TrimEnd('\0'), objectToOverwrite, s_Settings);
        }

        private class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                Stack<Type> chain = new Stack<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    chain.Push(t);
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly)
                            continue;
                        // Any class-typed field is taken here. Unity skips fields whose own class
                        // lacks [Serializable], and it also skips Dictionary fields, which
                        // Newtonsoft.Json writes out.
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                            members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                if (p.PropertyType == typeof(string))
                    p.ValueProvider = new EmptyStringProvider(p.ValueProvider);
                return p;
            }
        }

        private class EmptyStringProvider : IValueProvider
        {
            private readonly IValueProvider m_Inner;

            public EmptyStringProvider(IValueProvider inner)
            {
                m_Inner = inner;
            }

            public object GetValue(object target)
            {
                return m_Inner.GetValue(target) ?? string.Empty;
            }

            public void SetValue(object target, object value)
            {
                m_Inner.SetValue(target, value);
            }
        }
    }
}
