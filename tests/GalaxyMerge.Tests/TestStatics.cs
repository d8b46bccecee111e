using System;
using System.Collections;
using System.Reflection;
using GalaxyMerge.Profile;

namespace GalaxyMerge.Tests
{
    /// <summary>
    /// A new process for the game's own static state: every test game starts as the app would after a
    /// fresh launch. Static collections are emptied, other static references (cached nodes, singletons,
    /// event subscribers) are cleared; numbers and strings keep their values.
    /// </summary>
    public static class TestStatics
    {
        public static void Reset()
        {
            var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var type in typeof(ProfileManager).Assembly.GetTypes())
            {
                foreach (var closed in ClosedBases(type))
                {
                    foreach (var field in closed.GetFields(flags))
                    {
                        if (field.IsLiteral || field.FieldType.IsValueType || field.FieldType == typeof(string))
                        {
                            continue;
                        }
                        var value = field.GetValue(null);
                        if (value is IDictionary dictionary)
                        {
                            dictionary.Clear();
                        }
                        else if (value is IList list && !list.IsFixedSize)
                        {
                            list.Clear();
                        }
                        else if (!field.IsInitOnly && !(value is Array))
                        {
                            field.SetValue(null, null);
                        }
                    }
                }
            }
        }

        private static System.Collections.Generic.IEnumerable<Type> ClosedBases(Type type)
        {
            if (!type.ContainsGenericParameters)
            {
                yield return type;
            }
            for (var b = type.BaseType; b != null && b.Assembly == type.Assembly; b = b.BaseType)
            {
                if (b.IsGenericType && !b.ContainsGenericParameters)
                {
                    yield return b;
                }
            }
        }
    }
}
