// Stand-in for Mono.Android (Java.Lang): the base object, Class, JavaSystem and ICharSequence.
// Not the real platform.
using System;
using System.Collections;
using System.Linq;

namespace Java.Lang
{
    #region Object

    /// <summary>Base of every bound type.</summary>
    public class Object
    {
        /// <summary>Wraps a plain .NET value (string, int, bool, array) as Java does when it boxes it.</summary>
        internal static Object Wrap(object value)
        {
            return value == null ? null : value as Object ?? new Boxed(value);
        }

        private sealed class Boxed : Object
        {
            private readonly object _value;

            public Boxed(object value)
            {
                _value = value;
            }

            public override string ToString()
            {
                return Format(_value);
            }

            public override bool Equals(object obj)
            {
                return obj is Boxed other && Equals(_value, other._value);
            }

            public override int GetHashCode()
            {
                return _value.GetHashCode();
            }
        }

        /// <summary>Formats a value the way Java's toString shows it.</summary>
        internal static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case bool b:
                    return b ? "true" : "false";
                case string s:
                    return s;
                case IEnumerable items:
                    return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
                default:
                    return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    #endregion

    #region Class, JavaSystem, ICharSequence

    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        /// <summary>The .NET type this class stands for.</summary>
        internal Type Type { get; }

        public static Class FromType(Type type)
        {
            return new Class(type ?? throw new ArgumentNullException(nameof(type)));
        }

        public bool IsInstance(Object obj)
        {
            return obj != null && Type.IsInstanceOfType(obj);
        }
    }

    public static class JavaSystem
    {
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }

    public interface ICharSequence
    {
        int Length();

        char CharAt(int index);

        string ToString();
    }

    #endregion
}
