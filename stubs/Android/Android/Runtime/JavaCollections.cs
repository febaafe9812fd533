// Stand-in for Android.Runtime.IJavaObject, Extensions.JavaCast, JavaList and JavaDictionary of
// Mono.Android: Java's collections as managed ones. With no Java side here, a cast to another
// Java type is a managed cast.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
	}

	public static class Extensions
	{
		// Throws InvalidCastException when the object is not of that type, as Java's cast does
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			return instance == null ? null : instance as TResult ?? throw new InvalidCastException("Unable to convert instance of type '" + instance.GetType() + "' to type '" + typeof(TResult) + "'.");
		}
	}

	public class JavaList : Java.Lang.Object, IList
	{
		private readonly ArrayList m_items = new ArrayList();

		public object this[int index] { get { return m_items[index]; } set { m_items[index] = value; } }
		public int Count => m_items.Count;
		public bool IsFixedSize => false;
		public bool IsReadOnly => false;
		public bool IsSynchronized => false;
		public object SyncRoot => m_items.SyncRoot;
		public int Add(object value) => m_items.Add(value);
		public void Clear() => m_items.Clear();
		public bool Contains(object value) => m_items.Contains(value);
		public int IndexOf(object value) => m_items.IndexOf(value);
		public void Insert(int index, object value) => m_items.Insert(index, value);
		public void Remove(object value) => m_items.Remove(value);
		public void RemoveAt(int index) => m_items.RemoveAt(index);
		public void CopyTo(Array array, int index) => m_items.CopyTo(array, index);
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public class JavaList<T> : JavaList, IList<T>
	{
		public new T this[int index] { get { return (T)base[index]; } set { base[index] = value; } }
		public void Add(T item) => base.Add(item);
		public bool Contains(T item) => base.Contains(item);
		public int IndexOf(T item) => base.IndexOf(item);
		public void Insert(int index, T item) => base.Insert(index, item);
		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index >= 0)
			{
				RemoveAt(index);
			}
			return index >= 0;
		}
		public void CopyTo(T[] array, int arrayIndex) => base.CopyTo(array, arrayIndex);
		public new IEnumerator<T> GetEnumerator()
		{
			foreach (object item in (IEnumerable)this)
			{
				yield return (T)item;
			}
		}
	}

	public class JavaDictionary : Java.Lang.Object, IDictionary
	{
		/// <summary>
		/// A null key throws ArgumentNullException in this stub, unlike the Java HashMap behind
		/// JavaDictionary, which takes one.
		/// </summary>
		private readonly Hashtable m_items = new Hashtable();

		// Null for a key it does not hold, as Java's Map.get
		public object this[object key] { get { return m_items[key]; } set { m_items[key] = value; } }
		public ICollection Keys => m_items.Keys;
		public ICollection Values => m_items.Values;
		public int Count => m_items.Count;
		public bool IsFixedSize => false;
		public bool IsReadOnly => false;
		public bool IsSynchronized => false;
		public object SyncRoot => m_items.SyncRoot;
		public void Add(object key, object value) => m_items.Add(key, value);
		public void Clear() => m_items.Clear();
		public bool Contains(object key) => m_items.Contains(key);
		public void Remove(object key) => m_items.Remove(key);
		public void CopyTo(Array array, int index) => m_items.CopyTo(array, index);
		public IDictionaryEnumerator GetEnumerator() => m_items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
	}

	public class JavaDictionary<K, V> : JavaDictionary, IDictionary<K, V>
	{
		public JavaDictionary()
		{
		}

		public JavaDictionary(IDictionary<K, V> items)
		{
			foreach (KeyValuePair<K, V> item in items)
			{
				Add(item.Key, item.Value);
			}
		}

		public V this[K key] { get { return (V)base[key]; } set { base[key] = value; } }
		public new ICollection<K> Keys => new List<K>(System.Linq.Enumerable.Cast<K>(base.Keys));
		public new ICollection<V> Values => new List<V>(System.Linq.Enumerable.Cast<V>(base.Values));
		public void Add(K key, V value) => base.Add(key, value);
		public bool ContainsKey(K key) => Contains(key);
		public bool Remove(K key)
		{
			bool held = Contains(key);
			base.Remove(key);
			return held;
		}
		public bool TryGetValue(K key, out V value)
		{
			bool held = Contains(key);
			value = held ? (V)base[key] : default;
			return held;
		}
		public void Add(KeyValuePair<K, V> item) => Add(item.Key, item.Value);
		public bool Contains(KeyValuePair<K, V> item) => TryGetValue(item.Key, out V value) && Equals(value, item.Value);
		public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
		{
			foreach (KeyValuePair<K, V> item in this)
			{
				array[arrayIndex++] = item;
			}
		}
		public bool Remove(KeyValuePair<K, V> item) => Contains(item) && Remove(item.Key);
		public new IEnumerator<KeyValuePair<K, V>> GetEnumerator()
		{
			foreach (DictionaryEntry entry in (IDictionary)this)
			{
				yield return new KeyValuePair<K, V>((K)entry.Key, (V)entry.Value);
			}
		}
	}
}
