using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

using Dapper;

using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;

namespace IntercomLib.Data.Repository.Sql
{
    public class MetaDataSqlRepository : SqlRepositoryBase<MetaDataEntity>, IMetaDataRepository
    {
        public MetaDataSqlRepository(DbConnection databaseConnection)
            : base(databaseConnection)
        {
        }

        /// <summary>
        /// Gets the value of the key.
        /// </summary>
        /// <param name="key">The Key.</param>
        /// <returns>The Value.</returns>
        public string GetValue(string key)
        {
            return GetByKey(key)?.Value;
        }

        /// <summary>
        /// Sets the value to key overwriting any existing or create new entry if non existent.
        /// </summary>
        /// <param name="key">The Key.</param>
        /// <param name="value">The Value.</param>
        public void SetValue(string key, string value)
        {
            // Only this overload checks the key; the other members accept any key, including empty
            // ones.
            if (String.IsNullOrEmpty(key))
            {
                throw new ArgumentException("The Key cannot be null or empty string.");
            }

            MetaDataEntity entity = GetByKey(key);
            if (entity == null)
            {
                // A null value still inserts a row, so KeyExists returns true while GetValue
                // returns null.
                Add(new MetaDataEntity() { Key = key, Value = value });
                return;
            }

            // Skips the UPDATE when the stored text is already equal.
            if (entity.Value != value)
            {
                entity.Value = value;
                Update(entity);
            }
        }

        public void SetValue(string key, int value)
        {
            // Invariant culture keeps the stored text free of locale-specific formatting.
            SetValue(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void SetValue(string key, uint value)
        {
            SetValue(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void SetValue(string key, long value)
        {
            SetValue(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }



        public int? GetValueAsInt(string key)
        {
            // Missing keys give null; text that is not numeric throws FormatException, and
            // out-of-range text throws OverflowException.
            return (GetValue(key) == null) ? (int?)null : Int32.Parse(GetValue(key));
        }

        public uint? GetValueAsUInt(string key)
        {
            // A stored negative such as "-1" throws OverflowException here.
            return (GetValue(key) == null) ? (uint?)null : UInt32.Parse(GetValue(key));
        }

        public long? GetValueAsLong(string key)
        {
            return (GetValue(key) == null) ? (long?)null : long.Parse(GetValue(key));
        }

        /// <summary>
        /// Removes the key from the metaData table, so any subsequent use of GetValue(key) will return null.
        /// </summary>
        /// <param name="key">The Key.</param>
        public void RemoveKey(string key)
        {
            MetaDataEntity entity = GetByKey(key);
            if (entity != null)
            {
                Remove(entity);
            }
        }

        /// <summary>
        /// Determines whether the metaData table has a key.
        /// </summary>
        /// <param name="key">The Key.</param>
        /// <returns>True if the Key is in the Table, false otherwise.</returns>
        public bool KeyExists(string key)
        {
            MetaDataEntity entity = GetByKey(key);
            return entity != null;
        }


        /// <summary>
        /// Gets the value as DateTime instance.
        /// </summary>
        /// <param name="key">The Key.</param>
        /// <returns>The DateTime instance.</returns>
        public DateTime? GetValueAsDateTime(string key)
        {
            // Values are kept as ticks of 100 ns, e.g. one second is 10,000,000; the DateTime Kind
            // is not stored, so values read back as Unspecified.
            long? ticks = GetValueAsLong(key);
            return ticks == null ? (DateTime?)null : new DateTime(ticks.Value);
        }


        public void SetValue(string key, DateTime value)
        {
            SetValue(key, value.Ticks);
        }


        public void CompressDatabase()
        {
            // VACUUM rebuilds the SQLite file to reclaim free pages and cannot run inside an open
            // transaction.
            Connection.Execute("VACUUM;");
        }



        public MetaDataEntity GetByKey(string key)
        {
            // Returns null when no row matches and throws if more than one row has the key; the
            // key is passed as a parameter, the table name is interpolated.
            return Connection.QuerySingleOrDefault<MetaDataEntity>($"SELECT * FROM {TableName} WHERE Key = @Key",
                                                               new { Key = key});
        }



        /// <summary>
        /// Column names must match the Key and Value columns of the MetaData table.
        /// </summary>
        protected override ContentValues GetContentValues(MetaDataEntity entity)
        {
            ContentValues values = new ContentValues();
            values.Put("Key", entity.Key);
            values.Put("Value", entity.Value);

            return values;
        }

        protected override string TableName => TableNameString;

        public static string TableNameString => "MetaData";

    }
}
