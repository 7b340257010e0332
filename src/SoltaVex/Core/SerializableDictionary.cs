/*
 * Implements a dictionary as two parallel lists, keys and values, which Unity can serialize
 * because both are SerializeField lists; index i in one list pairs with index i in the other.
 * Every lookup finds a key's index by linear search, so most operations cost time in proportion to
 * Count. Each mutation updates both lists together so they stay the same length. The nested
 * Enumerator walks both lists in lockstep to produce pairs, and the explicit interface members
 * adapt the same lists to the generic and non-generic collection contracts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Serialization;

namespace SoltaVex.Core
{
	public class SerializableDictionary<TKey, TValue> : ICollection, ICollection<KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>
	{
		[SerializeField]
		[FormerlySerializedAs("keys")]
		private List<TKey> keys = new List<TKey>();

		[SerializeField]
		[FormerlySerializedAs("values")]
		private List<TValue> values = new List<TValue>();

		/// <summary>
		/// Returned by ICollection.SyncRoot for callers that want to lock externally; the class
		/// itself never locks on it.
		/// </summary>
		protected object _syncRoot = new object();

		public SerializableDictionary()
		{
		}

		public bool ContainsValue(TValue val)
        {
			return values.Contains(val);
        }

		/// <summary>
		/// Returns the live list and not a copy, so adding or removing through it breaks the index
		/// pairing with values; the same holds for Values.
		/// </summary>
		public ICollection<TKey> Keys
		{
			get { return keys; }
		}

		public ICollection<TValue> Values
		{
			get { return values; }
		}

		/// <summary>
		/// Unlike Dictionary, the setter only replaces the value of an existing key and throws for
		/// a missing one, so new keys must go through Add; both accessors search twice, once for
		/// Contains and once for IndexOf.
		/// </summary>
		public TValue this[TKey key]
		{
			get 
			{
                if(!keys.Contains(key))
				{
                    throw new KeyNotFoundException("Attempt to get a key " + key + " was attempted and not found");
				}

				return values[keys.IndexOf(key)];
			}
			set 
			{
				if (!keys.Contains(key))
				{
					throw new KeyNotFoundException("Attempt to set a key " + key + " was attempted and not found");
				}

				values[keys.IndexOf(key)] = value; 
			}
		}

		/// <summary>
		/// A null key throws; a missing key yields default(TValue) and false.
		/// </summary>
		public bool TryGetValue(TKey key, out TValue val)
		{
            if(key == null)
			{
                throw new ArgumentNullException("key is null");
			}

            int i = keys.IndexOf(key);

			if(i >= 0)
			{
				val = values[i];
                return true;		
			}
			else
			{
				val = default(TValue);
				return false;
			}
		}

		public bool ContainsKey(TKey key)
		{
			return keys.Contains(key);
		}

		/// <summary>
		/// Duplicates are rejected before either list changes, so a failed Add leaves both lists
		/// unchanged.
		/// </summary>
		public void Add(TKey key, TValue val)
		{
			if(keys.Contains(key))
			{
				throw new ArgumentException("Attempted to add duplicate key: " + key);
			}

            if(keys == null)
			{
                throw new ArgumentNullException("key is null");
			}

			keys.Add(key);
			values.Add(val);
		}

		/// <summary>
		/// The value goes at index i, and keys.Remove drops the first occurrence of the key, which
		/// is the same index that IndexOf found, so the pairing is kept.
		/// </summary>
		public bool Remove(TKey key)
        {
		    if (key == null)
		    {
		        throw new ArgumentNullException("key is null");
		    }
		   
            int i = keys.IndexOf(key);

		    if (i < 0)
		    {
                return false;
		    }

		    values.RemoveAt(i);
		    keys.Remove(key);

            return true;;
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
		{
			return GetEnumerator();
		}

		public Enumerator GetEnumerator()
		{
			return new Enumerator(keys, values);
		}

		/// <summary>
		/// Holds one enumerator per list; as with any List enumerator, changing either list during
		/// enumeration makes the next MoveNext throw.
		/// </summary>
		public class Enumerator : IDictionaryEnumerator, IDisposable, IEnumerator<KeyValuePair<TKey, TValue>>
		{
			private IEnumerator<TKey> _keysEnum;
			private IEnumerator<TValue> _valuesEnum;

			public Enumerator(List<TKey> keys, List<TValue> values)
			{
				_keysEnum = keys.GetEnumerator();
				_valuesEnum = values.GetEnumerator();
			}

			DictionaryEntry IDictionaryEnumerator.Entry
			{
				get { return new DictionaryEntry(Current.Key, Current.Value); }
			}

			object IDictionaryEnumerator.Key
			{
				get { return Current.Key; }
			}

			object IDictionaryEnumerator.Value
			{
				get { return Current.Value; }
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			/// <summary>
			/// Any exception from reading the two current elements is rethrown as
			/// InvalidOperationException.
			/// </summary>
			public KeyValuePair<TKey, TValue> Current
			{
				get
				{
					try 
					{
						return new KeyValuePair<TKey, TValue>(_keysEnum.Current, _valuesEnum.Current);
					}
					catch 
					{
						throw new InvalidOperationException();
					}
				}
			}


			public bool MoveNext()
			{
				// The non-short-circuit &= calls both MoveNext methods, so both lists always
				// advance together; the result is true only when both had another element.
				bool keyMoveResult = _keysEnum.MoveNext();
				keyMoveResult &= _valuesEnum.MoveNext();

				return keyMoveResult;
			}

			public void Reset()
			{
				_keysEnum.Reset();
				_valuesEnum.Reset();
			}

			#region IDisposable Support
			private bool disposedValue = false;

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// The disposedValue guard makes repeated calls dispose the two list enumerators only
			/// once.
			/// </summary>
			public virtual void Dispose(bool disposing)
			{
				if (!disposedValue)
				{
					if (disposing)
					{
					}

					_keysEnum.Dispose();
					_valuesEnum.Dispose();

					disposedValue = true;
				}
			}
			#endregion
		}

		#region ICollection<KeyValuePair<TKey, TValue>>
		/// <summary>
		/// Checks the arguments, then writes the pairs to index through index + Count - 1; for
		/// example, three pairs at index 2 need an array length of at least 5.
		/// </summary>
		void ICollection.CopyTo(Array array, int index)
		{
			if (array == null)
			{
			   throw new ArgumentNullException("array to copy to is null");
			}
			if (index < 0)
			{
			   throw new ArgumentOutOfRangeException("index is less than zero");
			}
			if (array.Length - index < keys.Count)
			{
			   throw new ArgumentException("The number of elements in the source ICollection is greater than the available space from 'index' to the end of the destination 'array'");
			}
			if (array.Rank > 1)
			{
			   throw new ArgumentException("array cannot be multidimensional");
			}
			if (!typeof(KeyValuePair<TKey, TValue>).IsAssignableFrom(array.GetType().GetElementType()))
			{
			   throw new ArgumentException(string.Format("ICollection type: KeyValuePair<{0},{1}> is not assignable from the array's element type", typeof(TKey).Name, typeof(TValue).Name));
			}

			for (int i = 0; i < keys.Count; ++i)
			{
                array.SetValue(new KeyValuePair<TKey, TValue>(keys[i], values[i]), index + i);
			}
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int index)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array to copy to is null");
			}
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index is less than zero");
			}
			if ((array.Length - index) < keys.Count)
			{
				throw new ArgumentException("The number of elements in the source ICollection is greater than the available space from 'index' to the end of the destination 'array'");
			}

			for (int i = 0; i < keys.Count; ++i)
			{
				array[i + index] = new KeyValuePair<TKey, TValue>(keys[i], values[i]);
			}
		}

		public void Clear()
		{
			keys.Clear();
			values.Clear();
		}
		#endregion

		#region ICollection
		object ICollection.SyncRoot
		{
			get { return _syncRoot; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
		{
			get { return false; }
		}
		#endregion

		#region IReadOnlyCollection
		public int Count
		{
			get { return keys.Count; }
		}
		#endregion
		
		/// <summary>
		/// Matches by key first, then compares the stored value with Equals.
		/// </summary>
		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> pair)
		{
			int index = keys.IndexOf(pair.Key);
			return index >= 0 && values[index].Equals(pair.Value);
		}
		
		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> pair)
        {
            Add(pair.Key, pair.Value);
        }

        /// <summary>
        /// Removes the entry only when both the key and its value match; a matching key with a
        /// different value returns false.
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> pair)
        {
            if (keys.Contains(pair.Key))
            {
                if (this[pair.Key].Equals(pair.Value))
                {
                    return Remove(pair.Key);
                }
            }
			
			return false;
		}
	}
}
