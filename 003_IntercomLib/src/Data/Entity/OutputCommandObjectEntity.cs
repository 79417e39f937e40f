/*
 * A queued output object: its type, GUID, priority, creation time and binary payload, as stored in
 * OutputCommandObjects.
 */
using System;

namespace IntercomLib.Data.Entity
{
    public class OutputCommandObjectEntity : EntityBase
    {
        public DateTime DateCreated { get; set; }

        public int ObjectType { get; set; }

        public string ObjectGuid { get; set; }

        public int Priority { get; set; }

        public byte[] Data { get; set; }
    }
}
