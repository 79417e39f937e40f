/*
 * Holds one scalar or string-array value as text, plus a PropertyValuePrimitiveType tag chosen by
 * whichever constructor ran. Each constructor writes its own text format, and the matching
 * GetValueAs method parses that text back. Those methods return null when the text is null and
 * wrap parse failures in PropertyValuesException. The getters never consult ValueType, so any
 * getter may be called on any primitive and succeeds whenever the text happens to parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IntercomLib.Objects
{
    public class PropertyValuePrimitive : PropertyValueElement
    {
        public PropertyValuePrimitiveType ValueType { get; }
        private readonly string _value;

        public PropertyValuePrimitive(string name, string value) : base(name)
        {
            _value = value;
            ValueType = PropertyValuePrimitiveType.String;
        }

        public PropertyValuePrimitive(string name, int value) : base(name)
        {
            _value = value.ToString();
            ValueType = PropertyValuePrimitiveType.Int;
        }

        public PropertyValuePrimitive(string name, long value) : base(name)
        {
            _value = value.ToString();
            ValueType = PropertyValuePrimitiveType.Long;
        }

        public PropertyValuePrimitive(string name, double value) : base(name)
        {
            // Invariant culture keeps the decimal separator a dot in every locale, matching the
            // invariant parse in GetValueAsDouble; for example, 1.5 is stored as "1.5".
            _value = value.ToString(CultureInfo.InvariantCulture);
            ValueType = PropertyValuePrimitiveType.Double;
        }

        public PropertyValuePrimitive(string name, bool value) : base(name)
        {
            _value = value ? "1" : "0";
            ValueType = PropertyValuePrimitiveType.Boolean;
        }

        public PropertyValuePrimitive(string name, DateTime value) : base(name)
        {
            // Stored as "UTC ticks|local-minus-UTC offset in milliseconds". A Utc-kind value gives
            // offset 0. A local 12:00 in a UTC+2 zone gives the ticks for UTC 10:00 and an offset
            // of 7200000, which GetValueAsDateTime adds back to reach 12:00 again.
            var dateTimeUtc = value.ToUniversalTime();
            var localMinusUtcOffset = value - value.ToUniversalTime();
            _value = dateTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture) + "|" +
                     localMinusUtcOffset.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
            ValueType = PropertyValuePrimitiveType.Date;
        }

        public PropertyValuePrimitive(string name, IEnumerable<string> values) : base(name)
        {
            var stringBuilder = new StringBuilder();
            foreach (string value in values)
            {
                // Rejected because GetValueAsStringArray splits on line breaks, so such an item
                // would read back as two items.
                if (value.Contains("\r\n"))
                {
                    throw new PropertyValuesException(
                        "Cannot create property value from string array. String array items cannot contain new line character sequence (\\r\\n), this sequence is used as value separator.");
                }

                // Each item, the last one included, ends with CRLF.
                stringBuilder.Append(value + "\r\n");
            }

            _value = stringBuilder.ToString();
            ValueType = PropertyValuePrimitiveType.StringArray;
        }

        public string GetValueAsString()
        {
            return _value;
        }

        public int? GetValueAsInt()
        {
            if (_value == null) return null;

            try
            {
                return int.Parse(_value);
            }
            catch (Exception e)
            {
                throw new PropertyValuesException("Failed to parse property value " + _value + " as int", e);
            }
        }

        /// <summary>
        /// The text of a negative number such as "-1" is out of range for uint and is wrapped in
        /// PropertyValuesException like any other parse failure.
        /// </summary>
        public uint? GetValueAsUint()
        {
            if (_value == null) return null;

            try
            {
                return uint.Parse(_value);
            }
            catch (Exception e)
            {
                throw new PropertyValuesException("Failed to parse property value " + _value + " as uint", e);
            }
        }

        public long? GetValueAsLong()
        {
            if (_value == null) return null;

            try
            {
                return long.Parse(_value);
            }
            catch (Exception e)
            {
                throw new PropertyValuesException("Failed to parse property value " + _value + " as long", e);
            }
        }

        public double? GetValueAsDouble()
        {
            if (_value == null) return null;

            try
            {
                return double.Parse(_value, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new PropertyValuesException("Failed to parse property value " + _value + " as double", e);
            }
        }

        /// <summary>
        /// This cannot throw: exactly "1" is true, and "0", "true" or any other text is false.
        /// </summary>
        public bool? GetValueAsBool()
        {
            return _value?.Equals("1");
        }

        public DateTime? GetValueAsDateTime()
        {
            if (_value == null) return null;

            try
            {
                // Example: "100000|2" splits into 100000 ticks and 2 ms, which is 20000 ticks,
                // giving 120000 ticks with an unspecified Kind. Text without '|' fails on the
                // second part, and that failure is wrapped.
                var dateTimeStringParts = _value.Split('|');

                var dateTime = new DateTime(long.Parse(dateTimeStringParts[0]));
                var localMinusUtcOffset = new TimeSpan(long.Parse(dateTimeStringParts[1]) * TimeSpan.TicksPerMillisecond);

                return dateTime.Add(localMinusUtcOffset);
            }
            catch (Exception e)
            {
                throw new PropertyValuesException("Failed to parse property value " + _value + " as DateTime", e);
            }
        }

        /// <summary>
        /// Example: the items a and an empty string are stored as "a\r\n\r\n", which becomes
        /// "a\n\n" and splits into a, empty, empty. Dropping the final piece gives back a and the
        /// empty string. Stored empty text gives an empty array.
        /// </summary>
        public string[] GetValueAsStringArray()
        {
            if (_value == null) return null;

            // Each item ends with CRLF, which the XML reader may have turned into LF; the empty
            // piece after the last separator is no item.
            var items = _value.Replace("\r\n", "\n").Split('\n').ToList();
            if (items[items.Count - 1].Length == 0) items.RemoveAt(items.Count - 1);
            return items.ToArray();
        }
    }
}
