/*
 * Adds typed add, insert, remove, lookup and key enumeration on top of the untyped
 * OrderedDictionary, which keeps entries in insertion order. Values are cast back to TValue on
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    // This class allows "strongly typed" usage of OrderedDictionary
    internal class CustomOrderedDictionary<TKey, TValue> : OrderedDictionary
    {
        /// <summary>
        /// The getter throws InvalidOperationException for a missing key instead of returning null;
        /// the setter replaces an existing entry or appends a new one.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                if (!ContainsKey(key))
                {
                    throw new InvalidOperationException();
                }

                // Throws InvalidCastException if the stored value was placed through the untyped
                // base members with another type.
                return (TValue)base[key];
            }
            set { base[key] = value; }
        }

        internal IEnumerable<TKey> Keys
        {
            // Keys that are not TKey are skipped rather than cast.
            get { return base.Keys.OfType<TKey>(); }
        }

        /// <summary>
        /// The base throws ArgumentException for a key already present.
        /// </summary>
        internal void Add(TKey key, TValue value)
        {
            base.Add(key, value);
        }

        /// <summary>
        /// The entry lands at the given position and later entries shift up; an index past the end
        /// throws.
        /// </summary>
        internal void Insert(int index, TKey key, TValue value)
        {
            base.Insert(index, key, value);
        }

        internal void Remove(TKey key)
        {
            base.Remove(key);
        }

        internal bool ContainsKey(TKey key)
        {
            return base.Contains(key);
        }
    }
}
