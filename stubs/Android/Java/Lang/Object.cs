// Stand-in for Java.Lang.Object, Java.Lang.Class, Java.Lang.ICharSequence, Java.Lang.Thread and
// Java.Lang's exceptions of Mono.Android: the base of every bound Java object. A value that is
// not a Java object (a number, a string, any managed object) is wrapped, as Java boxes it, where
// an object is wanted, and unwrapped by the explicit conversions.
using System;
using System.Collections.Concurrent;

namespace Java.Lang
{
	public class Object : Android.Runtime.IJavaObject
	{
		// Each managed type is one Java class, so two objects of one type share the same Class
		public Class Class
		{
			get { return Class.FromType(GetType()); }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		// Java boxes a primitive into an object (java.lang.Integer) where an object is wanted
		public static implicit operator Object(int value)
		{
			return new Boxed(value);
		}

		public static explicit operator int(Object value)
		{
			return (int)((Boxed)value).Value;
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new Boxed(value);
		}

		// As Java's toString
		public static explicit operator string(Object value)
		{
			return value?.ToString();
		}

		// The object itself, or a Java object that holds it
		internal static Object Wrap(object value)
		{
			return value == null ? null : value as Object ?? new Boxed(value);
		}

		// What Wrap was given
		internal static object Unwrap(Object value)
		{
			return value is Boxed boxed ? boxed.Value : value;
		}

		private sealed class Boxed : Object
		{
			public readonly object Value;

			public Boxed(object value)
			{
				Value = value;
			}

			public override string ToString()
			{
				return Value.ToString();
			}

			public override bool Equals(object obj)
			{
				return obj is Boxed other && Equals(Value, other.Value);
			}

			public override int GetHashCode()
			{
				return Value.GetHashCode();
			}
		}
	}

	public sealed class Class : Object
	{
		private static readonly ConcurrentDictionary<Type, Class> s_classes = new ConcurrentDictionary<Type, Class>();

		private Class(Type type)
		{
			Type = type;
		}

		internal Type Type { get; }

		public static Class FromType(Type type)
		{
			return s_classes.GetOrAdd(type, t => new Class(t));
		}

		// True for an object of this class or of a subclass, as java.lang.Class.isInstance
		internal bool IsInstance(object value)
		{
			return Type.IsInstanceOfType(value);
		}
	}

	public interface ICharSequence
	{
		char CharAt(int index);

		int Length();

		string ToString();
	}

	public class NullPointerException : System.Exception
	{
	}

	public class IndexOutOfBoundsException : System.Exception
	{
		public IndexOutOfBoundsException(string message) : base(message)
		{
		}
	}

	public class ClassCastException : InvalidCastException
	{
		public ClassCastException(string message) : base(message)
		{
		}
	}

	public class Thread : Object
	{
		public static void Sleep(long millis)
		{
			System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(millis));
		}
	}
}
