/*
 * Collects named ContentValue entries for one entity, each Put overload wrapping its argument in
 * the matching ContentValue so the type tag follows the compile-time overload. Keys must be
 * unique: Put uses Dictionary.Add, which throws ArgumentException on a repeated key and
 * ArgumentNullException on a null key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntercomLib.Data.Repository
{
    public class ContentValues
    {
        private readonly Dictionary<string, ContentValue> _values = new Dictionary<string, ContentValue>();

        public void Put(string key, string value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        public void Put(string key, int value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        public void Put(string key, int? value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        public void Put(string key, uint value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        public void Put(string key, long value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        public void Put(string key, long? value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        public void Put(string key, bool value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        /// <summary>
        /// There is no DateTime overload, so a non-nullable DateTime argument converts to this one
        /// and is tagged DateTimeNullable.
        /// </summary>
        public void Put(string key, DateTime? value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        public void Put(string key, byte[] value)
        {
            _values.Add(key, new ContentValue(key, value));
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public int Size => _values.Count;

        /// <summary>
        /// Keys and Values build new arrays on every call.
        /// </summary>
        public string[] Keys => _values.Keys.ToArray();

        public ContentValue[] Values => _values.Values.ToArray();
    }
}
