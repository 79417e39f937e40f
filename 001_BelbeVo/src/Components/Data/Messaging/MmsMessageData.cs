using System;
using System.Collections.Generic;
using System.Linq;

namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// An MMS message with its parts in the order the phone sent them.
    /// </summary>
    public class MmsMessageData : MessageData
    {
        private readonly List<MmsPartData> _mmsParts = new List<MmsPartData>();

        public override MessageType MessageType => MessageType.Mms;

        public IReadOnlyList<MmsPartData> MmsParts => _mmsParts;

        public void AddMmsPart(MmsPartData mmsPart)
        {
            _mmsParts.Add(mmsPart);
        }

        /// <summary>
        /// The non-empty text parts, one per line; empty when the message has no text.
        /// </summary>
        public string MmsText => string.Join(Environment.NewLine, _mmsParts.OfType<MmsTextPartData>()
            .Select(x => x.Text).Where(x => !string.IsNullOrEmpty(x)));
    }
}
