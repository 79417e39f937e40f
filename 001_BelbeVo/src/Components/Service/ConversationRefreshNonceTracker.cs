/*
 * Counts refreshes per conversation in a thread-safe dictionary. Each call to GetNext produces a
 * new, higher number for that conversation, which a caller can compare with GetCurrent to tell
 * whether a newer refresh has begun.
 */
using System.Collections.Concurrent;

namespace BelbeVo.Components.Service
{
    public class ConversationRefreshNonceTracker
    {
        public long GetNext(long androidConversationId)
        {
            // The first call for an id returns 1, and later calls return 2, 3 and so on.
            // Concurrent callers each receive a different value.
            return _nonces.AddOrUpdate(androidConversationId, 1L, (_, current) => current + 1);
        }

        public long? GetCurrent(long androidConversationId)
        {
            // Returns null before the first GetNext and after Remove. After Remove, the next
            // GetNext starts again at 1.
            return _nonces.TryGetValue(androidConversationId, out var nonce) ? (long?)nonce : null;
        }

        public bool Remove(long androidConversationId)
        {
            return _nonces.TryRemove(androidConversationId, out _);
        }

        private readonly ConcurrentDictionary<long, long> _nonces = new ConcurrentDictionary<long, long>();
    }
}
