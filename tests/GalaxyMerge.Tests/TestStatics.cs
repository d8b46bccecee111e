/*
 * Resets the static fields of the game's assembly between test games by reflection. The first call
 * records each settable value-type and string field; every later call writes those values back.
 * Static collections are emptied in place and other writable static references set to null.
 * ClosedBases widens the walk to closed generic base classes, which a generic type definition
 * cannot give values for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GalaxyMerge.Profile;

namespace GalaxyMerge.Tests
{
    /// <summary>
    /// A new process for the game's own static state: every test game starts as the app would after a
    /// fresh launch. Static collections are emptied, other static references (cached nodes, singletons,
    /// event subscribers) are cleared, numbers, flags and strings get back the values they had first.
    /// </summary>
    public static class TestStatics
    {
        /// <summary>
        /// Filled only on the first Reset and read on every later one; static, so it outlives each
        /// TestGame.
        /// </summary>
        private static Dictionary<FieldInfo, object> _initialValues;

        public static void Reset()
        {
            var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // first is read before ??= creates the map, so only the very first call records
            // instead of restoring.
            bool first = _initialValues == null;
            _initialValues ??= new Dictionary<FieldInfo, object>();
            // Every type in the assembly holding ProfileManager; statics in other assemblies are
            // left alone.
            foreach (var type in typeof(ProfileManager).Assembly.GetTypes())
            {
                foreach (var closed in ClosedBases(type))
                {
                    foreach (var field in closed.GetFields(flags))
                    {
                        // Constants and readonly value-type or string fields are skipped and keep
                        // their values.
                        if (field.IsLiteral || field.IsInitOnly && (field.FieldType.IsValueType || field.FieldType == typeof(string)))
                        {
                            continue;
                        }
                        if (field.FieldType.IsValueType || field.FieldType == typeof(string))
                        {
                            if (first)
                            {
                                _initialValues[field] = field.GetValue(null);
                            }
                            else if (_initialValues.TryGetValue(field, out var initial))
                            {
                                // A field that was not seen on the first call has no entry and is
                                // left as it is.
                                field.SetValue(null, initial);
                            }
                            continue;
                        }
                        var value = field.GetValue(null);
                        // Arrays are kept out of the Clear lookup, and a parameterless Clear is
                        // used only on an enumerable, so a List, Dictionary or HashSet is emptied
                        // while the field keeps its object.
                        var clear = value is Array ? null : value?.GetType().GetMethod("Clear", Type.EmptyTypes);
                        if (clear != null && value is IEnumerable)
                        {
                            clear.Invoke(value, null);
                        }
                        else if (!field.IsInitOnly && !(value is Array))
                        {
                            // Any other writable reference, such as a singleton instance or an
                            // event delegate, becomes null; readonly references that are not
                            // collections, and every array, keep their objects.
                            field.SetValue(null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields the type itself unless it has open generic parameters, whose statics cannot be
        /// read, then each closed generic base up the chain while it stays in the same assembly, so
        /// statics of a base closed over a game type are reset too; a base shared by several types
        /// is visited once for each.
        /// </summary>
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
