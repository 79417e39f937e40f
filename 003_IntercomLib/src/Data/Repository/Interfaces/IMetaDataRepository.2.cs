using System;

namespace IntercomLib.Data.Repository.Interfaces
{
    /// <summary>
    /// Key/value store of text; the typed overloads convert to and from strings, and a missing key
    /// reads as null.
    /// </summary>
    public interface IMetaDataRepository
    {
        string GetValue(string key);
        void SetValue(string key, string value);

        void SetValue(string key, int value);

        void SetValue(string key, uint value);

        void SetValue(string key, long value);


        int? GetValueAsInt(string key);

        uint? GetValueAsUInt(string key);

        long? GetValueAsLong(string key);


        DateTime? GetValueAsDateTime(string key);

        /// <summary>
        /// Values written here are meant to be read back with GetValueAsDateTime.
        /// </summary>
        void SetValue(string key, DateTime value);


        void RemoveKey(string key);

        bool KeyExists(string key);

        void CompressDatabase();
    }
}
