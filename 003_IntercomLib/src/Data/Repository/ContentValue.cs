/*
 * Holds one column value as a key, a boxed object and a ContentValueType tag chosen by which
 * public constructor overload the caller hits. Each typed getter checks the tag, not the runtime
 * type, and throws InvalidCastException naming the key and stored type when they differ, so a
 * value must be read back with the getter that matches how it was built.
 */
using System;

namespace IntercomLib.Data.Repository
{
    public class ContentValue
    {
        /// <summary>
        /// Overload resolution fixes the tag at compile time: a string variable holding null still
        /// gets String, while a literal null argument does not compile because it matches both the
        /// string and byte[] overloads.
        /// </summary>
        public ContentValue(string key, string value) : this(key, value, ContentValueType.String)
        {
        }

        public ContentValue(string key, int value) : this(key, value, ContentValueType.Int)
        {
        }

        /// <summary>
        /// A null int? is boxed as a null reference and GetValueAsIntNullable unboxes it back to
        /// null; the long? and DateTime? overloads behave the same way.
        /// </summary>
        public ContentValue(string key, int? value) : this(key, value, ContentValueType.IntNullable)
        {
        }

        public ContentValue(string key, uint value) : this(key, value, ContentValueType.UInt)
        {
        }

        public ContentValue(string key, long value) : this(key, value, ContentValueType.Long)
        {
        }

        public ContentValue(string key, long? value) : this(key, value, ContentValueType.LongNullable)
        {
        }

        public ContentValue(string key, bool value) : this(key, value, ContentValueType.Boolean)
        {
        }

        public ContentValue(string key, DateTime value) : this(key, value, ContentValueType.DateTime)
        {
        }

        public ContentValue(string key, DateTime? value) : this(key, value, ContentValueType.DateTimeNullable)
        {
        }

        public ContentValue(string key, byte[] value) : this(key, value, ContentValueType.ByteArray)
        {
        }

        /// <summary>
        /// Every public constructor funnels here, so Key, Value and Type are set once and never
        /// change afterwards.
        /// </summary>
        private ContentValue(string key, object value, ContentValueType contentValueType)
        {
            Key = key;
            Value = value;
            Type = contentValueType;
        }

        public string Key { get; }
        public object Value { get; }
        public ContentValueType Type { get; }


        public string GetValueAsString()
        {
            if (Type != ContentValueType.String)
                throw new InvalidCastException($"Invalid cast to String, value type of key {Key} is {Type}");

            return (string)Value;
        }

        /// <summary>
        /// The tag match is strict: a value built from int 5 is tagged Int, so GetValueAsLong
        /// throws even though 5 fits in a long.
        /// </summary>
        public int GetValueAsInt()
        {
            if (Type != ContentValueType.Int)
                throw new InvalidCastException($"Invalid cast to Int, value type of key {Key} is {Type}");

            return (int)Value;
        }

        public int? GetValueAsIntNullable()
        {
            if (Type != ContentValueType.IntNullable)
                throw new InvalidCastException($"Invalid cast to IntNullable, value type of key {Key} is {Type}");

            return (int?)Value;
        }

        /// <summary>
        /// Unboxing needs the boxed type to be exactly uint, which the tag check ensures because
        /// only the uint constructor sets UInt.
        /// </summary>
        public uint GetValueAsUInt()
        {
            if (Type != ContentValueType.UInt)
                throw new InvalidCastException($"Invalid cast to UInt, value type of key {Key} is {Type}");

            return (uint)Value;
        }

        public long GetValueAsLong()
        {
            if (Type != ContentValueType.Long)
                throw new InvalidCastException($"Invalid cast to Long, value type of key {Key} is {Type}");

            return (long)Value;
        }

        public long? GetValueAsLongNullable()
        {
            if (Type != ContentValueType.LongNullable)
                throw new InvalidCastException($"Invalid cast to LongNullable, value type of key {Key} is {Type}");

            return (long?)Value;
        }

        public bool GetValueAsBool()
        {
            if (Type != ContentValueType.Boolean)
                throw new InvalidCastException($"Invalid cast to Bool, value type of key {Key} is {Type}");

            return (bool)Value;
        }

        public DateTime? GetValueAsDateTimeNullable()
        {
            if (Type != ContentValueType.DateTimeNullable)
                throw new InvalidCastException($"Invalid cast to DateTimeNullable, value type of key {Key} is {Type}");

            return (DateTime?)Value;
        }

        public DateTime GetValueAsDateTime()
        {
            if (Type != ContentValueType.DateTime)
                throw new InvalidCastException($"Invalid cast to DateTime, value type of key {Key} is {Type}");

            return (DateTime)Value;
        }

        /// <summary>
        /// Returns the stored array reference itself, so changes made through the result are
        /// visible in this ContentValue.
        /// </summary>
        public byte[] GetValueAsByteArray()
        {
            if (Type != ContentValueType.ByteArray)
                throw new InvalidCastException($"Invalid cast to ByteArray, value type of key {Key} is {Type}");

            return (byte[]) Value;
        }
    }
}
