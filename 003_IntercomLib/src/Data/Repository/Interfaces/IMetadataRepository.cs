/*
 * Metadata store keyed by string, with typed setters for string, int, uint, long and DateTime.
 * Only the int, uint, long and DateTime getters are typed, and they return nullable values. Also
 * offers key checks, key removal and database compaction.
 */
using System;

namespace IntercomLib.Data.Repository.Interfaces
{
    public interface IMetadataRepository
    {
        string GetValue(string key);
        void SetValue(string key, string value);
        void SetValue(string key, int value);
        void SetValue(string key, uint value);
        void SetValue(string key, long value);
        int? GetValueAsInt(string key);
        uint? GetValueAsUInt(string key);
        long? GetValueAsLong(string key);
        void RemoveKey(string key);
        bool KeyExists(string key);
        DateTime? GetValueAsDateTime(string key);
        void SetValue(string key, DateTime value);
        void CompressDatabase();
    }
}
