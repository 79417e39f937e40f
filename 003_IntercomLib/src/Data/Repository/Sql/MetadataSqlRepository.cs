/*
 * Keeps string key/value pairs in the MetaData table, one row per key. Numeric and DateTime
 * setters turn their value into invariant-culture text and funnel into the string SetValue, which
 * inserts a missing key, skips an unchanged value and otherwise updates the row; the numeric
 * getters parse that text back.
 */
using System;
using System.Data.Common;
using System.Globalization;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;
using Dapper;

namespace IntercomLib.Data.Repository.Sql
{
    public class MetadataSqlRepository : SqlRepositoryBase<MetaDataEntity>, IMetadataRepository
    {
        public MetadataSqlRepository(DbConnection databaseConnection) : base(databaseConnection)
        {
        }

        public static string TableNameString => "MetaData";

        protected override string TableName => TableNameString;
        
        public string GetValue(string key)
        {
            return GetByKey(key)?.Value;
        }

        public void SetValue(string key, string value)
        {
            // Only this setter checks the key; RemoveKey, KeyExists and the getters pass any key
            // straight to the query.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("The Key cannot be null or empty string.");
            }

            MetaDataEntity metaDataEntity = GetByKey(key);

            // If was not found, create a new Metadata
            if (metaDataEntity == null)
            {
                Add(new MetaDataEntity { Key = key, Value = value });
            }
            else
            {
                // If it's the same do nothing
                if (metaDataEntity.Value == value)
                    return;

                metaDataEntity.Value = value;
                Update(metaDataEntity);
            }
        }

        public void SetValue(string key, int value)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetValue(string key, uint value)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetValue(string key, long value)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public int? GetValueAsInt(string key)
        {
            // Returns null when the key is missing; otherwise int.Parse throws FormatException or
            // OverflowException if the stored text is not a valid int.
            return (GetValue(key) != null) ? int.Parse(GetValue(key)) : (int?)null;
        }

        public uint? GetValueAsUInt(string key)
        {
            return (GetValue(key) != null) ? uint.Parse(GetValue(key)) : (uint?)null;
        }

        public long? GetValueAsLong(string key)
        {
            return (GetValue(key) != null) ? long.Parse(GetValue(key)) : (long?)null;
        }

        /// <summary>
        /// Removing a key that is not stored does nothing, so the nullable setters can pass null
        /// without checking first.
        /// </summary>
        public void RemoveKey(string key)
        {
            MetaDataEntity metaDataEntity = GetByKey(key);

            if (metaDataEntity != null)
            {
                Remove(metaDataEntity);
            }
        }

        public bool KeyExists(string key)
        {
            return GetByKey(key) != null;
        }

        public DateTime? GetValueAsDateTime(string key)
        {
            var time = GetValueAsLong(key);

            // Values are written as DateTime.Ticks, so new DateTime(ticks) restores the same
            // moment but with Kind Unspecified; for example, ticks 0 reads back as
            // DateTime.MinValue.
            return time != null ? new DateTime(time.Value) : (DateTime?) null;
        }

        public void SetValue(string key, DateTime value)
        {
            SetValue(key, value.Ticks);
        }

        public void CompressDatabase()
        {
            Connection.Execute("VACUUM;");
        }

        private MetaDataEntity GetByKey(string key)
        {
            // QuerySingleOrDefault returns null when the key is absent and throws if several rows
            // share it.
            return Connection.QuerySingleOrDefault<MetaDataEntity>("SELECT * FROM " + TableName + " WHERE Key = @Key", new { Key = key });
        }

        protected override ContentValues GetContentValues(MetaDataEntity entity)
        {
            ContentValues contentValues = new ContentValues();

            contentValues.Put("Key", entity.Key);
            contentValues.Put("Value", entity.Value);

            return contentValues;
        }
    }
}
