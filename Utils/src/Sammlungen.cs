/*
 * Generic collections that answer a missing key with a default value instead of an exception. They
 * are an insertion-ordered set, a dictionary whose keys pass through an optional normalizer,
 * counting and summing maps that read 0 for absent keys, a map that gathers several values per
 * key, and a sparse int-indexed array that converts to and from "index:wert|index:wert" text. Each
 * class wraps one or two private BCL collections and keeps them consistent through its own methods
 * only. SArray.ToString formats its values with Tools.o2s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utils
{
	/// <summary>
	/// Eine Menge ohne doppelte Einträge, die die Reihenfolge des Einfügens behält.
	/// </summary>
	public class Set<T> : IEnumerable<T>
	{
		/// <summary>
		/// Holds the elements in insertion order for enumeration and asArray; every change must
		/// also be applied to index so the two stay identical.
		/// </summary>
		private readonly List<T> liste = new List<T>();
		/// <summary>
		/// Gives constant-time duplicate checks; Add consults it first, so liste never receives an
		/// element twice.
		/// </summary>
		private readonly HashSet<T> index = new HashSet<T>();

		public Set() { }

		public Set(IEnumerable<T> werte)
		{
			Add(werte);
		}

		public int Count => liste.Count;

		public bool Add(T wert)
		{
			// HashSet.Add returns false for a duplicate, so the element is appended to liste only
			// on its first insertion, and the original position is kept.
			if (!index.Add(wert)) return false;
			liste.Add(wert);
			return true;
		}

		public void Add(IEnumerable<T> werte)
		{
			if (werte == null) return;
			// Goes through the single-element Add, so duplicates inside werte or already in the
			// set are dropped; e.g. adding {b, a, b} to {a} gives [a, b].
			foreach (T w in werte) Add(w);
		}

		public bool Remove(T wert)
		{
			if (!index.Remove(wert)) return false;
			// List.Remove searches linearly and takes out the first equal element, which is the
			// only one because of the invariant above.
			liste.Remove(wert);
			return true;
		}

		/// <summary>
		/// A null argument always gives false here, whatever was added.
		/// </summary>
		public bool Contains(T wert) => wert != null && index.Contains(wert);

		/// <summary>
		/// True if at least one argument is contained; an empty argument list gives false.
		/// </summary>
		public bool ContainsOne(params T[] werte) => werte != null && werte.Any(Contains);

		public void Clear()
		{
			liste.Clear();
			index.Clear();
		}

		public T[] asArray(bool sortiert = false)
		{
			T[] rv = liste.ToArray();
			// Array.Sort uses the default comparer of T, so sorting only works for element types
			// that implement IComparable; without sortiert the insertion order is kept.
			if (sortiert) Array.Sort(rv);
			return rv;
		}

		public IEnumerator<T> GetEnumerator() => liste.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// Ein Dictionary, dessen Indexer für fehlende Schlüssel den Standardwert liefert; ein
	/// optionaler Normierer bereitet die Schlüssel vor (z.B. Großschreibung).
	/// </summary>
	public class SDict<K, V> : IEnumerable<KeyValuePair<K, V>>
	{
		private readonly Dictionary<K, V> dict = new Dictionary<K, V>();
		/// <summary>
		/// Optional key transformation applied by every keyed member; null means keys are used
		/// unchanged.
		/// </summary>
		private readonly Func<K, K> normierer;

		public SDict() { }

		public SDict(Func<K, K> normierer)
		{
			this.normierer = normierer;
		}

		/// <summary>
		/// All access goes through here, so with a normalizer such as ToUpper, "abc" and "ABC"
		/// address the same entry.
		/// </summary>
		private K Norm(K key) => normierer == null ? key : normierer(key);

		public V this[K key]
		{
			// A null or absent key reads as default(V) instead of throwing; the key is normalized
			// before the lookup.
			get => key != null && dict.TryGetValue(Norm(key), out V v) ? v : default;
			set => dict[Norm(key)] = value;
		}

		public int Count => dict.Count;

		/// <summary>
		/// Returns the stored, already normalized keys, not the forms callers passed in.
		/// </summary>
		public IEnumerable<K> Keys => dict.Keys;

		public IEnumerable<V> Values => dict.Values;

		/// <summary>
		/// Unlike Dictionary.Add this overwrites an existing entry rather than throwing.
		/// </summary>
		public void Add(K key, V wert) => this[key] = wert;

		public bool Contains(K key) => key != null && dict.ContainsKey(Norm(key));

		public bool Remove(K key) => key != null && dict.Remove(Norm(key));

		public void Clear() => dict.Clear();

		/// <summary>
		/// Exposes the inner dictionary itself; writes through it skip the normalizer.
		/// </summary>
		public Dictionary<K, V> GetDict() => dict;

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => dict.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// Zählt Vorkommen je Schlüssel; ein fehlender Schlüssel zählt 0.
	/// </summary>
	public class Counter<T> : IEnumerable<KeyValuePair<T, int>>
	{
		/// <summary>
		/// Counts for non-null keys; Dictionary rejects null keys, so those are kept in
		/// ohneSchluessel.
		/// </summary>
		private readonly Dictionary<T, int> dict = new Dictionary<T, int>();
		/// <summary>Der Zähler des Schlüssels null (etwa: Raum ohne Wohneinheit)</summary>
		private int? ohneSchluessel;

		public int this[T key]
		{
			// Null key reads ohneSchluessel (0 while unset), other keys read their stored count or
			// 0.
			get => key == null ? ohneSchluessel ?? 0 : dict.TryGetValue(key, out int v) ? v : 0;
			set { if (key == null) ohneSchluessel = value; else dict[key] = value; }
		}

		/// <summary>
		/// The null key counts as one entry once it has been set, even to 0.
		/// </summary>
		public int Count => dict.Count + (ohneSchluessel.HasValue ? 1 : 0);

		public T[] Keys() => this.Select(kv => kv.Key).ToArray();

		public T[] GetKeys() => Keys();

		public int Get(T key) => this[key];

		/// <summary>
		/// Returns the new count; e.g. Add("x") twice on an empty counter returns 1, then 2.
		/// </summary>
		public int Add(T key, int anzahl = 1) => this[key] = this[key] + anzahl;

		public void Clear()
		{
			dict.Clear();
			// Resetting to null, not 0, also removes the null key from Count and from enumeration.
			ohneSchluessel = null;
		}

		/// <summary>
		/// The null-key count is enumerated last, as a pair with default(T) as key, so Keys() can
		/// include default(T).
		/// </summary>
		public IEnumerator<KeyValuePair<T, int>> GetEnumerator() =>
			(ohneSchluessel.HasValue ? dict.Append(new KeyValuePair<T, int>(default, ohneSchluessel.Value)) : dict).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// Summiert Beträge je Schlüssel; ein fehlender Schlüssel hat die Summe 0.
	/// </summary>
	public class Summer<T> : IEnumerable<KeyValuePair<T, double>>
	{
		private readonly Dictionary<T, double> dict = new Dictionary<T, double>();

		public double this[T key]
		{
			// Reading with a null or absent key gives 0; setting goes straight to the dictionary,
			// with no separate null-key slot.
			get => key != null && dict.TryGetValue(key, out double v) ? v : 0;
			set => dict[key] = value;
		}

		public IEnumerable<T> Keys => dict.Keys;

		/// <summary>
		/// Returns the new total; e.g. Add(k, 2.5) then Add(k, 1) returns 2.5, then 3.5.
		/// </summary>
		public double Add(T key, double wert) => this[key] = this[key] + wert;

		public void Clear() => dict.Clear();

		public IEnumerator<KeyValuePair<T, double>> GetEnumerator() => dict.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// Sammelt mehrere Werte je Schlüssel; Get liefert für einen fehlenden Schlüssel ein leeres
	/// Array.
	/// </summary>
	public class Collector<K, V> : IEnumerable<KeyValuePair<K, List<V>>>
	{
		private readonly Dictionary<K, List<V>> dict = new Dictionary<K, List<V>>();

		/// <summary>
		/// Takes at least one value plus any further ones, so a key never ends up with an empty
		/// list.
		/// </summary>
		public void Add(K key, V wert, params V[] weitere)
		{
			// Creates the list on the first value for a key and stores it before the values are
			// appended.
			if (!dict.TryGetValue(key, out List<V> l)) dict[key] = l = new List<V>();
			l.Add(wert);
			l.AddRange(weitere);
		}

		/// <summary>
		/// ToArray returns a new array, so changing the result does not change the stored list; a
		/// missing or null key gives an empty array, not null.
		/// </summary>
		public V[] Get(K key) => key != null && dict.TryGetValue(key, out List<V> l) ? l.ToArray() : new V[0];

		public V[] this[K key] => Get(key);

		public bool Contains(K key) => key != null && dict.ContainsKey(key);

		public IEnumerable<K> Keys => dict.Keys;

		/// <summary>
		/// Number of values under the key, 0 for a missing or null key.
		/// </summary>
		public int Count(K key) => key != null && dict.TryGetValue(key, out List<V> l) ? l.Count : 0;

		public void Clear() => dict.Clear();

		/// <summary>
		/// Enumeration hands out the stored lists themselves, so changes made through them affect
		/// the collector.
		/// </summary>
		public IEnumerator<KeyValuePair<K, List<V>>> GetEnumerator() => dict.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// Ein dünn besetztes Array: nicht gesetzte Indizes liefern den Standardwert. Als Text
	/// "index:wert|index:wert".
	/// </summary>
	public class SArray<T>
	{
		/// <summary>
		/// SortedDictionary keeps indices ascending, which fixes the order ToString writes them in.
		/// </summary>
		private readonly SortedDictionary<int, T> werte = new SortedDictionary<int, T>();

		public T this[int i]
		{
			get => werte.TryGetValue(i, out T v) ? v : default;
			set => werte[i] = value;
		}

		public int Count => werte.Count;

		public void FromString(string s, Func<string, T> conv)
		{
			// Clears first, so the array holds exactly what the text describes, and empty text
			// leaves it empty.
			werte.Clear();
			if (string.IsNullOrWhiteSpace(s)) return;
			foreach (string teil in s.Split('|'))
			{
				int p = teil.IndexOf(':');
				// A part needs an integer before the first colon and at least one character before
				// it; other parts are skipped. E.g. "3:a|x|1:b" gives {1:b, 3:a}, and everything
				// after the first colon goes to conv.
				if (p > 0 && int.TryParse(teil.Substring(0, p), out int i))
					werte[i] = conv(teil.Substring(p + 1));
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var kv in werte)
			{
				if (sb.Length > 0) sb.Append('|');
				// Writes ascending indices, so the example above becomes "1:b|3:a"; null values
				// become empty text through o2s.
				sb.Append(kv.Key).Append(':').Append(Tools.o2s(kv.Value));
			}
			return sb.ToString();
		}
	}
}
