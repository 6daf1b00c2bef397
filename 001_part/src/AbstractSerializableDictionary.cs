/*
 * Wraps a sorted dictionary so that Unity, which serializes lists but not dictionaries, can store
 * it as two parallel lists supplied by subclasses. The sorted map is built from those lists on
 * first use and is the only store afterwards. Edits reach the lists only when
 * PrepareForSerialization copies the map back out, so it must run before the object is saved.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public abstract class AbstractSerializableDictionary<KeyType, ValueType> :
	IDictionary<KeyType, ValueType>, IInspectable
{

    /// <summary>
    /// Index i of keys pairs with index i of values; subclasses back both lists with serialized
    /// fields.
    /// </summary>
    protected abstract List<KeyType> keys
    {
        get;
        set;
    }

    protected abstract List<ValueType> values
    {
        get;
        set;
    }


    /// <summary>
    /// The order of the keys; key types that cannot compare themselves give their own.
    /// </summary>
    protected virtual IComparer<KeyType> KeyComparer
    {
        get { return Comparer<KeyType>.Default; }
    }

    private SortedDictionary<KeyType, ValueType> Map
    {
        get
        {
            if (map == null)
            {
                // The comparer is read once here, so a later change to KeyComparer does not
                // reorder an existing map. A key repeated in the lists makes Add throw, and while
                // either list is null the map starts empty.
                map = new SortedDictionary<KeyType, ValueType>(KeyComparer);
                if (keys != null && values != null)
                {
                    for (int i = 0; i < keys.Count; i++)
                    {
                        map.Add(keys[i], values[i]);
                    }
                }
            }
            return map;
        }
    }

    public void PrepareForSerialization()
    {
        // Both lists come out in comparer order, so keys ["b","a"] with values [2,1] are rewritten
        // as ["a","b"] and [1,2].
        keys = new List<KeyType>(Map.Keys);
        values = new List<ValueType>(Map.Values);
    }
    private SortedDictionary<KeyType, ValueType> map = null;


    /* IDictionary Implementation */

    #region IDictionary implementation
    public ICollection<KeyType> Keys
    {
        get { throw new NotImplementedException(); }
    }

    public bool Remove(KeyType key)
    {
        throw new NotImplementedException();
    }

    public bool Remove(KeyValuePair<KeyType, ValueType> item)
    {
        throw new NotImplementedException();
    }

    public ICollection<ValueType> Values
    {
        get { throw new NotImplementedException(); }
    }

    public ValueType this[KeyType key]
    {
        get
        {
            return Map[key];
        }
        set
        {
            try
            {
                Map[key] = value;
            }
            catch (ArgumentException ex)
            {
                Debug.Log("Invalid argument to dictionary " + ex.StackTrace);
                throw;
            }
        }
    }

    public void Add(KeyType key, ValueType value)
    {
        try
        {
            Map.Add(key, value);
        }
        catch (ArgumentException)
        {
            // A repeated key surfaces as a new exception whose message names the key and the
            // value.
            throw new ArgumentException("Key already in dictionary (" + key + ":" + value + ")");
        }
    }

    public void Add(KeyValuePair<KeyType, ValueType> item)
    {
        throw new NotImplementedException();
    }

    public bool Contains(KeyValuePair<KeyType, ValueType> item)
    {
        throw new NotImplementedException();
    }

    public bool ContainsKey(KeyType key)
    {
        return Map.ContainsKey(key);
    }

    public bool ContainsValue(ValueType value)
    {
        return Map.ContainsValue(value);
    }

    public bool TryGetValue(KeyType key, out ValueType value)
    {
        return Map.TryGetValue(key, out value);
    }

    public void CopyTo(KeyValuePair<KeyType, ValueType>[] array, int arrayIndex)
    {
        throw new NotImplementedException();
    }

    public int Count
    {
        get { return Map.Count; }
    }

    public bool IsReadOnly
    {
        get { throw new NotImplementedException(); }
    }

    public void Clear()
    {
        Map.Clear();
    }

    public IEnumerator<KeyValuePair<KeyType, ValueType>> GetEnumerator()
    {
        return Map.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        throw new NotImplementedException();
    }
    #endregion
}
