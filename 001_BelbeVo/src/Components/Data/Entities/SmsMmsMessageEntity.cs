/*
 * Maps one stored SMS or MMS row: SmsMmsConversationId points to the repository conversation row,
 * and AndroidMessageId stays null until the phone has numbered the message.
 */
using System;
using System.Collections.Generic;
using BelbeVo.Components.Data.Messaging;
using IntercomLib.Data.Entity;

namespace BelbeVo.Components.Data.Entities
{
    /// <summary>
    /// A row of SmsMmsMessages. MmsParts is filled for MMS messages only.
    /// </summary>
    public class SmsMmsMessageEntity : EntityBase
    {
        public uint SmsMmsConversationId { get; set; }
        public long? AndroidMessageId { get; set; }
        public MessageFolderType MessageFolderType { get; set; }
        public MessageType MessageType { get; set; }
        public bool Read { get; set; }
        public DateTime Date { get; set; }
        public string Body { get; set; }
        public bool IncrementalSyncFlag { get; set; }
        /// <summary>
        /// Starts as an empty list, so adding parts needs no null check; SMS rows leave it empty.
        /// </summary>
        public IList<MmsPartEntity> MmsParts { get; set; } = new List<MmsPartEntity>();
    }
}
