/*
 * Runs text searches over SMS/MMS data already stored in a local SQLite database, and each public
 * pair of methods returns either a page object or just its result list. Every search escapes the
 * query for LIKE, builds a fixed SQL string, opens a fresh connection, and lets Dapper map the
 * aliased columns onto CachedMessageSearchResult. The paged searches ask for one row more than the
 * limit so TrimPage can tell whether another page exists. The only state kept between calls is the
 * connection string, and no call depends on another having run first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Dapper;
using BelbeVo.Components.Data.Repository.Interfaces;
using BelbeVo.Components.Data.Search;

namespace BelbeVo.Components.Data.Repository.Sql {
    /// <summary>
    /// Repository that searches already cached SMS/MMS data in the local device
    /// database. It never reads a live device or performs a fetch.
    /// </summary>
    public class CachedMessageSearchSqlRepository : ICachedMessageSearchRepository {
        /// <summary>
        /// Only the connection string is kept, not the connection object, so each search opens and
        /// disposes its own SQLiteConnection.
        /// </summary>
        private readonly string _connectionString;

        public CachedMessageSearchSqlRepository(DbConnection connection) {
            // Throws ArgumentNullException both when the connection is null and when its
            // ConnectionString is null. The passed connection is never opened or stored here.
            _connectionString = connection?.ConnectionString ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Convenience form of SearchAllCachedPage that returns only the rows and drops the
        /// HasMoreResults flag.
        /// </summary>
        public IEnumerable<CachedMessageSearchResult> SearchAllCached(uint registeredDeviceId, string query, int limit, int offset = 0) {
            return SearchAllCachedPage(registeredDeviceId, query, limit, offset).Results;
        }

        /// <summary>
        /// Searches the whole device at once: conversation previews and participant names or
        /// addresses, message bodies, and MMS text parts, merged and sorted newest first. offset
        /// counts rows of that merged list.
        /// </summary>
        public SearchResultsPage<CachedMessageSearchResult> SearchAllCachedPage(uint registeredDeviceId, string query, int limit, int offset = 0) {
            // A null or empty query concatenates to "%%", which matches every non-null text value,
            // so the search then lists everything for the device.
            var likeQuery = "%" + EscapeLikeValue(query) + "%";
            var sql = BuildGlobalSearchSql();

            using (var connection = OpenConnection()) {
                // Limit is sent as limit + 1 as a look-ahead row. For example, with limit 20 a
                // query with 21 or more matches returns 21 rows here.
                var results = connection.Query<CachedMessageSearchResult>(
                    sql,
                    new {
                        RegisteredDeviceId = registeredDeviceId,
                        LikeQuery = likeQuery,
                        Limit = limit + 1,
                        Offset = offset
                    }).ToList();

                // Drops the extra look-ahead row and turns its presence into HasMoreResults.
                return TrimPage(results, limit);
            }
        }

        /// <summary>
        /// Convenience form of SearchConversationPage that returns only the rows.
        /// </summary>
        public IEnumerable<CachedMessageSearchResult> SearchConversation(uint registeredDeviceId, uint conversationRepositoryId, string query, int limit, int offset = 0) {
            return SearchConversationPage(registeredDeviceId, conversationRepositoryId, query, limit, offset).Results;
        }

        /// <summary>
        /// Same paging scheme as the global search, but limited to one conversation and only
        /// message bodies and MMS text parts. Conversation rows are not searched.
        /// </summary>
        public SearchResultsPage<CachedMessageSearchResult> SearchConversationPage(uint registeredDeviceId, uint conversationRepositoryId, string query, int limit, int offset = 0) {
            var likeQuery = "%" + EscapeLikeValue(query) + "%";
            var sql = BuildConversationSearchSql();

            using (var connection = OpenConnection()) {
                var results = connection.Query<CachedMessageSearchResult>(
                    sql,
                    new {
                        RegisteredDeviceId = registeredDeviceId,
                        ConversationRepositoryId = conversationRepositoryId,
                        LikeQuery = likeQuery,
                        Limit = limit + 1,
                        Offset = offset
                    }).ToList();

                return TrimPage(results, limit);
            }
        }

        /// <summary>
        /// Convenience form of SearchConversationMessagesPage that returns only the rows.
        /// </summary>
        public IEnumerable<CachedMessageSearchResult> SearchConversationMessages(uint registeredDeviceId, uint conversationRepositoryId, string query, IReadOnlyCollection<uint> messageRepositoryIds) {
            return SearchConversationMessagesPage(registeredDeviceId, conversationRepositoryId, query, messageRepositoryIds).Results;
        }

        /// <summary>
        /// Searches only the given message ids inside one conversation, with no limit or offset, so
        /// the whole match set comes back in one page.
        /// </summary>
        public SearchResultsPage<CachedMessageSearchResult> SearchConversationMessagesPage(uint registeredDeviceId, uint conversationRepositoryId, string query, IReadOnlyCollection<uint> messageRepositoryIds) {
            // A null or empty id list returns a default-constructed page without opening a
            // connection. This also keeps an empty list out of the IN clause below.
            if (messageRepositoryIds == null || messageRepositoryIds.Count == 0) {
                return new SearchResultsPage<CachedMessageSearchResult>();
            }

            var likeQuery = "%" + EscapeLikeValue(query) + "%";
            var sql = BuildConversationMessagesSearchSql();

            using (var connection = OpenConnection()) {
                // Dapper expands the MessageRepositoryIds collection into one parameter per id for
                // the IN @MessageRepositoryIds clause.
                var results = connection.Query<CachedMessageSearchResult>(
                    sql,
                    new {
                        RegisteredDeviceId = registeredDeviceId,
                        ConversationRepositoryId = conversationRepositoryId,
                        LikeQuery = likeQuery,
                        MessageRepositoryIds = messageRepositoryIds
                    }).ToList();

                // No look-ahead row is requested here, so HasMoreResults is always false.
                return new SearchResultsPage<CachedMessageSearchResult> {
                    Results = results,
                    HasMoreResults = false
                };
            }
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it. Each search wraps it
        /// in a using block.
        /// </summary>
        private SQLiteConnection OpenConnection() {
            var connection = new SQLiteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Expects the list to hold up to limit + 1 rows. For example, limit 20 and 21 rows gives
        /// 20 results with HasMoreResults true, and 20 rows stays unchanged with false. With limit
        /// 0, any match gives an empty list with HasMoreResults true.
        /// </summary>
        private static SearchResultsPage<CachedMessageSearchResult> TrimPage(List<CachedMessageSearchResult> results, int limit) {
            bool hasMoreResults = results.Count > limit;
            if (hasMoreResults) {
                results = results.Take(limit).ToList();
            }

            return new SearchResultsPage<CachedMessageSearchResult> {
                Results = results,
                HasMoreResults = hasMoreResults
            };
        }

        /// <summary>
        /// Makes the user's text match literally inside LIKE by prefixing the wildcards % and _ and
        /// the escape character with a backslash, which the SQL names as its ESCAPE character.
        /// </summary>
        private static string EscapeLikeValue(string value) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }

            // Backslashes are doubled first. If they came after, the backslashes added for % and _
            // would be doubled again and stop escaping. For example, 50%_off becomes 50\%\_off.
            return value
                .Replace("\\", "\\\\")
                .Replace("%", "\\%")
                .Replace("_", "\\_");
        }

        /// <summary>
        /// Builds one compound SELECT of three UNION ALL branches that share the same column order:
        /// conversation matches, message body matches, and MMS text part matches.
        /// </summary>
        private static string BuildGlobalSearchSql() {
            var builder = new StringBuilder();

            builder.AppendLine("SELECT");
            // ResultType 0 marks a conversation-level hit with a NULL MessageRepositoryId. The
            // message branches use 1.
            builder.AppendLine("    0 AS ResultType,");
            builder.AppendLine("    C.RegisteredDeviceId,");
            builder.AppendLine("    C.Id AS ConversationRepositoryId,");
            builder.AppendLine("    C.AndroidConversationId,");
            builder.AppendLine("    NULL AS MessageRepositoryId,");
            builder.AppendLine("    C.LastMessageAndroidId AS AndroidMessageId,");
            builder.AppendLine("    C.LastMessageType AS MessageType,");
            builder.AppendLine("    C.Date,");
            builder.AppendLine("    ConvAddr.DisplayName AS ConversationDisplayName,");
            builder.AppendLine("    ConvAddr.Address AS ConversationAddressText,");
            builder.AppendLine("    C.LastMessagePreview AS MatchText,");
            builder.AppendLine("    C.LastMessagePreview AS Snippet,");
            builder.AppendLine("    'Conversation' AS MatchedField");
            builder.AppendLine("FROM SmsMmsConversations C");
            // The grouped subquery gives at most one row per conversation, so the LEFT JOIN cannot
            // multiply conversation rows. For conversations with several participants, the name
            // and address come from just one of the grouped rows.
            builder.AppendLine("LEFT JOIN (");
            builder.AppendLine("    SELECT CCA.SmsMmsConversationId, CA.DisplayName, CA.Address");
            builder.AppendLine("    FROM SmsMmsConversationCanonicalAddress CCA");
            builder.AppendLine("    INNER JOIN SmsMmsCanonicalAddresses CA ON CA.Id = CCA.SmsMmsCanonicalAddressId");
            builder.AppendLine("    GROUP BY CCA.SmsMmsConversationId");
            builder.AppendLine(") ConvAddr ON ConvAddr.SmsMmsConversationId = C.Id");
            builder.AppendLine("WHERE C.RegisteredDeviceId = @RegisteredDeviceId");
            builder.AppendLine("  AND (");
            // The C# string '\\' reaches SQLite as a single backslash, matching the escaping done
            // by EscapeLikeValue.
            builder.AppendLine("    C.LastMessagePreview LIKE @LikeQuery ESCAPE '\\'");
            // EXISTS checks every participant of the conversation, so a conversation can match on
            // a participant other than the one whose name and address are shown.
            builder.AppendLine("    OR EXISTS (");
            builder.AppendLine("      SELECT 1 FROM SmsMmsConversationCanonicalAddress CCA3");
            builder.AppendLine("        INNER JOIN SmsMmsCanonicalAddresses CA3 ON CA3.Id = CCA3.SmsMmsCanonicalAddressId");
            builder.AppendLine("        WHERE CCA3.SmsMmsConversationId = C.Id");
            builder.AppendLine("          AND (CA3.DisplayName LIKE @LikeQuery ESCAPE '\\' OR CA3.Address LIKE @LikeQuery ESCAPE '\\')");
            builder.AppendLine("    )");
            builder.AppendLine("  )");
            // UNION ALL keeps duplicates, so one message can appear both as a Body hit and as one
            // hit per matching MMS text part.
            builder.AppendLine("UNION ALL");
            builder.AppendLine("SELECT");
            builder.AppendLine("    1 AS ResultType,");
            builder.AppendLine("    C.RegisteredDeviceId,");
            builder.AppendLine("    C.Id AS ConversationRepositoryId,");
            builder.AppendLine("    C.AndroidConversationId,");
            builder.AppendLine("    M.Id AS MessageRepositoryId,");
            builder.AppendLine("    M.AndroidMessageId,");
            builder.AppendLine("    M.MessageType AS MessageType,");
            builder.AppendLine("    M.Date,");
            builder.AppendLine("    ConvAddr.DisplayName AS ConversationDisplayName,");
            builder.AppendLine("    ConvAddr.Address AS ConversationAddressText,");
            builder.AppendLine("    M.Body AS MatchText,");
            builder.AppendLine("    M.Body AS Snippet,");
            builder.AppendLine("    'Body' AS MatchedField");
            builder.AppendLine("FROM SmsMmsMessages M");
            builder.AppendLine("INNER JOIN SmsMmsConversations C ON C.Id = M.SmsMmsConversationId");
            builder.AppendLine("LEFT JOIN (");
            builder.AppendLine("    SELECT CCA.SmsMmsConversationId, CA.DisplayName, CA.Address");
            builder.AppendLine("    FROM SmsMmsConversationCanonicalAddress CCA");
            builder.AppendLine("    INNER JOIN SmsMmsCanonicalAddresses CA ON CA.Id = CCA.SmsMmsCanonicalAddressId");
            builder.AppendLine("    GROUP BY CCA.SmsMmsConversationId");
            builder.AppendLine(") ConvAddr ON ConvAddr.SmsMmsConversationId = C.Id");
            builder.AppendLine("WHERE C.RegisteredDeviceId = @RegisteredDeviceId");
            builder.AppendLine("  AND M.Body LIKE @LikeQuery ESCAPE '\\'");
            builder.AppendLine("UNION ALL");
            builder.AppendLine("SELECT");
            builder.AppendLine("    1 AS ResultType,");
            builder.AppendLine("    C.RegisteredDeviceId,");
            builder.AppendLine("    C.Id AS ConversationRepositoryId,");
            builder.AppendLine("    C.AndroidConversationId,");
            builder.AppendLine("    M.Id AS MessageRepositoryId,");
            builder.AppendLine("    M.AndroidMessageId,");
            builder.AppendLine("    M.MessageType AS MessageType,");
            builder.AppendLine("    M.Date,");
            builder.AppendLine("    ConvAddr.DisplayName AS ConversationDisplayName,");
            builder.AppendLine("    ConvAddr.Address AS ConversationAddressText,");
            // MMS part data is cast to TEXT so LIKE can run on it, and the same cast text is
            // returned as the match and snippet.
            builder.AppendLine("    CAST(P.Data AS TEXT) AS MatchText,");
            builder.AppendLine("    CAST(P.Data AS TEXT) AS Snippet,");
            builder.AppendLine("    'MmsTextPart' AS MatchedField");
            builder.AppendLine("FROM MmsParts P");
            builder.AppendLine("INNER JOIN SmsMmsMessages M ON M.Id = P.SmsMmsMessageId");
            builder.AppendLine("INNER JOIN SmsMmsConversations C ON C.Id = M.SmsMmsConversationId");
            builder.AppendLine("LEFT JOIN (");
            builder.AppendLine("    SELECT CCA.SmsMmsConversationId, CA.DisplayName, CA.Address");
            builder.AppendLine("    FROM SmsMmsConversationCanonicalAddress CCA");
            builder.AppendLine("    INNER JOIN SmsMmsCanonicalAddresses CA ON CA.Id = CCA.SmsMmsCanonicalAddressId");
            builder.AppendLine("    GROUP BY CCA.SmsMmsConversationId");
            builder.AppendLine(") ConvAddr ON ConvAddr.SmsMmsConversationId = C.Id");
            builder.AppendLine("WHERE C.RegisteredDeviceId = @RegisteredDeviceId");
            // Only parts with PartType 1 are searched, so other parts are never read as text.
            builder.AppendLine("  AND P.PartType = 1");
            builder.AppendLine("  AND CAST(P.Data AS TEXT) LIKE @LikeQuery ESCAPE '\\'");
            // The positional key 8 is the Date column, counting from ResultType as 1. Adding or
            // reordering columns in any branch changes what is sorted. The ORDER BY applies to the
            // whole union, not to the last branch alone.
            builder.AppendLine("ORDER BY 8 DESC");
            // LIMIT and OFFSET also apply to the merged, sorted union, so paging covers all three
            // kinds of hit together.
            builder.AppendLine("LIMIT @Limit OFFSET @Offset;");

            return builder.ToString();
        }

        /// <summary>
        /// Two branches, body and MMS text part, both restricted to one conversation by its
        /// repository id and also checked against the device id.
        /// </summary>
        private static string BuildConversationSearchSql() {
            var builder = new StringBuilder();

            builder.AppendLine("SELECT");
            builder.AppendLine("    1 AS ResultType,");
            builder.AppendLine("    C.RegisteredDeviceId,");
            builder.AppendLine("    C.Id AS ConversationRepositoryId,");
            builder.AppendLine("    C.AndroidConversationId,");
            builder.AppendLine("    M.Id AS MessageRepositoryId,");
            builder.AppendLine("    M.AndroidMessageId,");
            builder.AppendLine("    M.MessageType AS MessageType,");
            builder.AppendLine("    M.Date,");
            // Conversation name and address are returned as NULL because the caller already has
            // the conversation context. The columns stay so the row shape matches the other
            // searches.
            builder.AppendLine("    NULL AS ConversationDisplayName,");
            builder.AppendLine("    NULL AS ConversationAddressText,");
            builder.AppendLine("    M.Body AS MatchText,");
            builder.AppendLine("    M.Body AS Snippet,");
            builder.AppendLine("    'Body' AS MatchedField");
            builder.AppendLine("FROM SmsMmsMessages M");
            builder.AppendLine("INNER JOIN SmsMmsConversations C ON C.Id = M.SmsMmsConversationId");
            builder.AppendLine("WHERE C.RegisteredDeviceId = @RegisteredDeviceId");
            builder.AppendLine("  AND C.Id = @ConversationRepositoryId");
            builder.AppendLine("  AND M.Body LIKE @LikeQuery ESCAPE '\\'");
            builder.AppendLine("UNION ALL");
            builder.AppendLine("SELECT");
            builder.AppendLine("    1 AS ResultType,");
            builder.AppendLine("    C.RegisteredDeviceId,");
            builder.AppendLine("    C.Id AS ConversationRepositoryId,");
            builder.AppendLine("    C.AndroidConversationId,");
            builder.AppendLine("    M.Id AS MessageRepositoryId,");
            builder.AppendLine("    M.AndroidMessageId,");
            builder.AppendLine("    M.MessageType AS MessageType,");
            builder.AppendLine("    M.Date,");
            builder.AppendLine("    NULL AS ConversationDisplayName,");
            builder.AppendLine("    NULL AS ConversationAddressText,");
            builder.AppendLine("    CAST(P.Data AS TEXT) AS MatchText,");
            builder.AppendLine("    CAST(P.Data AS TEXT) AS Snippet,");
            builder.AppendLine("    'MmsTextPart' AS MatchedField");
            builder.AppendLine("FROM MmsParts P");
            builder.AppendLine("INNER JOIN SmsMmsMessages M ON M.Id = P.SmsMmsMessageId");
            builder.AppendLine("INNER JOIN SmsMmsConversations C ON C.Id = M.SmsMmsConversationId");
            builder.AppendLine("WHERE C.RegisteredDeviceId = @RegisteredDeviceId");
            builder.AppendLine("  AND C.Id = @ConversationRepositoryId");
            builder.AppendLine("  AND P.PartType = 1");
            builder.AppendLine("  AND CAST(P.Data AS TEXT) LIKE @LikeQuery ESCAPE '\\'");
            builder.AppendLine("ORDER BY 8 DESC");
            builder.AppendLine("LIMIT @Limit OFFSET @Offset;");

            return builder.ToString();
        }

        /// <summary>
        /// Same two branches as the conversation search, further restricted to the listed message
        /// ids and without LIMIT or OFFSET.
        /// </summary>
        private static string BuildConversationMessagesSearchSql() {
            var builder = new StringBuilder();

            builder.AppendLine("SELECT");
            builder.AppendLine("    1 AS ResultType,");
            builder.AppendLine("    C.RegisteredDeviceId,");
            builder.AppendLine("    C.Id AS ConversationRepositoryId,");
            builder.AppendLine("    C.AndroidConversationId,");
            builder.AppendLine("    M.Id AS MessageRepositoryId,");
            builder.AppendLine("    M.AndroidMessageId,");
            builder.AppendLine("    M.MessageType AS MessageType,");
            builder.AppendLine("    M.Date,");
            builder.AppendLine("    NULL AS ConversationDisplayName,");
            builder.AppendLine("    NULL AS ConversationAddressText,");
            builder.AppendLine("    M.Body AS MatchText,");
            builder.AppendLine("    M.Body AS Snippet,");
            builder.AppendLine("    'Body' AS MatchedField");
            builder.AppendLine("FROM SmsMmsMessages M");
            builder.AppendLine("INNER JOIN SmsMmsConversations C ON C.Id = M.SmsMmsConversationId");
            builder.AppendLine("WHERE C.RegisteredDeviceId = @RegisteredDeviceId");
            builder.AppendLine("  AND C.Id = @ConversationRepositoryId");
            // Dapper replaces @MessageRepositoryIds with a parenthesised list of parameters, one
            // per id.
            builder.AppendLine("  AND M.Id IN @MessageRepositoryIds");
            builder.AppendLine("  AND M.Body LIKE @LikeQuery ESCAPE '\\'");
            builder.AppendLine("UNION ALL");
            builder.AppendLine("SELECT");
            builder.AppendLine("    1 AS ResultType,");
            builder.AppendLine("    C.RegisteredDeviceId,");
            builder.AppendLine("    C.Id AS ConversationRepositoryId,");
            builder.AppendLine("    C.AndroidConversationId,");
            builder.AppendLine("    M.Id AS MessageRepositoryId,");
            builder.AppendLine("    M.AndroidMessageId,");
            builder.AppendLine("    M.MessageType AS MessageType,");
            builder.AppendLine("    M.Date,");
            builder.AppendLine("    NULL AS ConversationDisplayName,");
            builder.AppendLine("    NULL AS ConversationAddressText,");
            builder.AppendLine("    CAST(P.Data AS TEXT) AS MatchText,");
            builder.AppendLine("    CAST(P.Data AS TEXT) AS Snippet,");
            builder.AppendLine("    'MmsTextPart' AS MatchedField");
            builder.AppendLine("FROM MmsParts P");
            builder.AppendLine("INNER JOIN SmsMmsMessages M ON M.Id = P.SmsMmsMessageId");
            builder.AppendLine("INNER JOIN SmsMmsConversations C ON C.Id = M.SmsMmsConversationId");
            builder.AppendLine("WHERE C.RegisteredDeviceId = @RegisteredDeviceId");
            builder.AppendLine("  AND C.Id = @ConversationRepositoryId");
            builder.AppendLine("  AND M.Id IN @MessageRepositoryIds");
            builder.AppendLine("  AND P.PartType = 1");
            builder.AppendLine("  AND CAST(P.Data AS TEXT) LIKE @LikeQuery ESCAPE '\\'");
            // Sorts by Date (column 8) newest first, then by ResultType. The trailing semicolon
            // ends the statement since no LIMIT clause follows.
            builder.AppendLine("ORDER BY 8 DESC, 1 DESC;");

            return builder.ToString();
        }
    }
}
