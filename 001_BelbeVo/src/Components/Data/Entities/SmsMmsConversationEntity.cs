using System;
using System.Collections.Generic;
using IntercomLib.Data.Entity;

namespace BelbeVo.Components.Data.Entities
{
    /// <summary>
    /// A row of SmsMmsConversations. Property names are the column names, as Dapper maps by name;
    /// Addresses come from the SmsMmsConversationCanonicalAddress join table.
    /// </summary>
    public class SmsMmsConversationEntity : EntityBase
    {
        public uint RegisteredDeviceId { get; set; }
        public long? AndroidConversationId { get; set; }
        public bool Read { get; set; }
        public DateTime Date { get; set; }
        public int MessageCount { get; set; }
        public string LastMessagePreview { get; set; }
        public long? LastMessageAndroidId { get; set; }
        public int? LastMessageType { get; set; }
        public bool IncrementalSyncFlag { get; set; }
        public ICollection<SmsMmsCanonicalAddressEntity> Addresses { get; set; } = new List<SmsMmsCanonicalAddressEntity>();
    }
}
