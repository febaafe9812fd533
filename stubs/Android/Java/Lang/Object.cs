// Stand-in for Java.Lang.Object, Java.Lang.Class, Java.Lang.ICharSequence and
// Java.Lang.NullPointerException of Mono.Android: the base of every bound Java object.
using System;
using System.Collections.Concurrent;

namespace Java.Lang
{
	public class Object : IDisposable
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
}
