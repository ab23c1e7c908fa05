// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.Graphics), written from this program's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace ESRI.ArcGIS.Client.Graphics
{
	public class DictionaryChangedEventArgs : EventArgs
	{
		public DictionaryChangedEventArgs(string key, object newValue)
		{
			Key = key;
			NewValue = newValue;
		}

		public string Key { get; }
		public object NewValue { get; }
	}

	/// <summary>A dictionary that tells of each added, set or removed entry.</summary>
	public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, INotifyPropertyChanged
	{
		private readonly Dictionary<TKey, TValue> _items;

		public ObservableDictionary() { _items = new Dictionary<TKey, TValue>(); }
		public ObservableDictionary(IDictionary<TKey, TValue> items) { _items = new Dictionary<TKey, TValue>(items); }

		public event EventHandler<DictionaryChangedEventArgs> DictionaryChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public TValue this[TKey key]
		{
			get => _items[key];
			set
			{
				_items[key] = value;
				OnChanged(key, value);
			}
		}

		public void Add(TKey key, TValue value)
		{
			_items.Add(key, value);
			OnChanged(key, value);
		}

		public bool Remove(TKey key)
		{
			if (!_items.Remove(key)) return false;
			OnChanged(key, null);
			return true;
		}

		public void Clear()
		{
			_items.Clear();
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
		}

		private void OnChanged(TKey key, object newValue)
		{
			DictionaryChanged?.Invoke(this, new DictionaryChangedEventArgs(key?.ToString(), newValue));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
		}

		public int Count => _items.Count;
		public bool IsReadOnly => false;
		public ICollection<TKey> Keys => _items.Keys;
		public ICollection<TValue> Values => _items.Values;
		IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => _items.Keys;
		IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => _items.Values;
		public bool ContainsKey(TKey key) => _items.ContainsKey(key);
		public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);
		public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
		public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int index) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, index);
		public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
