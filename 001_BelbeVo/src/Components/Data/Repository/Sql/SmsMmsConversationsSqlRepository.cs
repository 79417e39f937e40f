/*
 * Stores SMS/MMS conversations per registered device through Dapper, and links each conversation
 * to canonical address rows through the SmsMmsConversationCanonicalAddress join table.
 * AddWithAddresses writes the conversation, finds or creates each canonical address through the
 * address repository it is passed, and inserts the link rows, all in one transaction. The read
 * methods filter by RegisteredDeviceId and attach addresses in one of two ways: by folding a
 * three-table join row by row, or by running one follow-up query per conversation. The
 * incremental-sync helpers aggregate only rows with IncrementalSyncFlag = 1, and the id helpers
 * turn an empty result into -1.
 */
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Repository.Interfaces;
using Dapper;
using IntercomLib.Data.Repository;
using IntercomLib.Data.Repository.Interfaces;
using IntercomLib.Data.Repository.Sql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace BelbeVo.Components.Data.Repository.Sql
{
    public class SmsMmsConversationsSqlRepository : SqlRepositoryBase<SmsMmsConversationEntity>,
        ISmsMmsConversationsRepository
    {
        protected override string TableName => TableNameString;

        public static string TableNameString => "SmsMmsConversations";

        /// <summary>
        /// Only AddAddressToConversation reads this field; the read queries spell the same table
        /// name literally.
        /// </summary>
        public static string SmsMmsConversationCanonicalAddressTableName = "SmsMmsConversationCanonicalAddress";

        /// <summary>
        /// Log tag used when AddWithAddresses fails.
        /// </summary>
        private const string Tag = "SmsMmsConvsRepo";

        public SmsMmsConversationsSqlRepository(DbConnection databaseConnection) : base(databaseConnection) { }

        /// <summary>
        /// Returns the new conversation id and replaces the entity's Addresses with the stored
        /// address entities, which carry database ids. If any step throws, the error is logged and
        /// rethrown, and the using block disposes the transaction without a commit.
        /// </summary>
        public uint AddWithAddresses(SmsMmsConversationEntity smsMmsConversationEntity, ISmsMmsCanonicalAddressesRepository canonicalAddressesRepository)
        {
            using (var transaction = Connection.BeginTransaction())
            {
                try
                {
                    // The id must be set before the loop, because every link row written below
                    // references it.
                    smsMmsConversationEntity.Id = Add(smsMmsConversationEntity, transaction);

                    var addresses = new Collection<SmsMmsCanonicalAddressEntity>();
                    foreach (var incomingAddress in smsMmsConversationEntity.Addresses)
                    {
                        SmsMmsCanonicalAddressEntity existingAddress;

                        // Only addresses with an Android canonical id can match an existing row.
                        // An address without one always creates a new canonical address row, even
                        // if an identical address already exists.
                        if (incomingAddress.AndroidCanonicalAddressId != null)
                        {
                            // update/create from the conversation's registered device id and android
                            // canonical address id, the device id a new row below is stored with
                            existingAddress = canonicalAddressesRepository.GetByDeviceIdAndAndroidCanonicalAddressId(
                                smsMmsConversationEntity.RegisteredDeviceId,
                                (long)incomingAddress.AndroidCanonicalAddressId
                            );
                        }
                        else
                        {
                            existingAddress = null;
                        }

                        if (existingAddress == null)
                        {
                            existingAddress = new SmsMmsCanonicalAddressEntity
                            {
                                RegisteredDeviceId = smsMmsConversationEntity.RegisteredDeviceId,
                                AndroidCanonicalAddressId = incomingAddress.AndroidCanonicalAddressId,
                                Address = incomingAddress.Address,
                                DisplayName = incomingAddress.DisplayName
                            };

                            existingAddress.Id = canonicalAddressesRepository.Add(existingAddress, transaction);
                        }
                        else
                        {
                            // A matched row keeps its id and device but takes the incoming text
                            // and display name, so the latest values from the device win.
                            existingAddress.Address = incomingAddress.Address;
                            existingAddress.DisplayName = incomingAddress.DisplayName;

                            canonicalAddressesRepository.Update(existingAddress, transaction);
                        }

                        addresses.Add(existingAddress);
                        // One link row is written per incoming address. Two incoming addresses
                        // that resolve to the same canonical row produce two link inserts.
                        AddAddressToConversation(smsMmsConversationEntity.Id, existingAddress.Id, transaction);
                    }

                    smsMmsConversationEntity.Addresses = addresses;

                    transaction.Commit();
                    return smsMmsConversationEntity.Id;
                }
                catch (Exception e)
                {
                    LogLib.Log.E(Tag, $"AddWithAddresses FAILED: conv.Id={smsMmsConversationEntity.Id}, " +
                                       $"aId={smsMmsConversationEntity.AndroidConversationId}, " +
                                       $"addressCount={smsMmsConversationEntity.Addresses.Count}", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// This single statement removes rows from the conversations table only, and it runs
        /// outside any transaction.
        /// </summary>
        public void RemoveAllForRegisteredDevice(uint registeredDeviceId)
        {
            var query = "DELETE FROM " + TableName + " WHERE RegisteredDeviceId = @RegisteredDeviceId";

            Connection.Execute(query, new { RegisteredDeviceId = registeredDeviceId});
        }

        /// <summary>
        /// Each joined row holds one (conversation, address) pair. Dapper splits the row into the
        /// two entities at the Id column, which is its default split column. For example, a
        /// conversation with two addresses yields two rows and comes back as one entity with two
        /// addresses. Because the joins are inner joins, a conversation with no linked address is
        /// not returned at all.
        /// </summary>
        public IEnumerable<SmsMmsConversationEntity> GetAllByRegisteredDeviceIdOrderByDateDesc(uint registeredDeviceId)
        {
            var conversationDictionary = new Dictionary<uint, SmsMmsConversationEntity>();

            var query = "SELECT SMC.*, SMCA.* " +
                        "FROM " + TableName + " SMC " +
                        "  INNER JOIN SmsMmsConversationCanonicalAddress SMCCA ON SMCCA.SmsMmsConversationId = SMC.Id" +
                        "  INNER JOIN SmsMmsCanonicalAddresses SMCA ON SMCA.Id = SMCCA.SmsMmsCanonicalAddressId" +
                        " WHERE SMC.RegisteredDeviceId = @RegisteredDeviceId" +
                            " ORDER BY Date DESC";

            return Connection.Query<SmsMmsConversationEntity, SmsMmsCanonicalAddressEntity, SmsMmsConversationEntity>(
                query,
                (conversation, address) =>
                {
                    // The first row seen for a conversation becomes the shared instance, and later
                    // rows for the same id only append their address to it.
                    if (!conversationDictionary.TryGetValue(conversation.Id, out var conversationEntry))
                    {
                        conversationEntry = conversation;
                        conversationEntry.Addresses = new List<SmsMmsCanonicalAddressEntity>();
                        conversationDictionary.Add(conversation.Id, conversationEntry);
                    }

                    conversationEntry.Addresses.Add(address);
                    return conversationEntry;
                }, 
                new
                {
                    RegisteredDeviceId = registeredDeviceId
                }
            ).Distinct();
        }

        /// <summary>
        /// This works like the method above, restricted to conversations whose
        /// AndroidConversationId is NULL.
        /// </summary>
        public IEnumerable<SmsMmsConversationEntity> GetAllWithAndroidConversationIdNullByRegisteredDeviceIdOrderByDateDesc(uint registeredDeviceId)
        {
            var conversationDictionary = new Dictionary<uint, SmsMmsConversationEntity>();

            var query = "SELECT SMC.*, SMCA.* " +
                        "FROM " + TableName + " SMC " +
                        "  INNER JOIN SmsMmsConversationCanonicalAddress SMCCA ON SMCCA.SmsMmsConversationId = SMC.Id" +
                        "  INNER JOIN SmsMmsCanonicalAddresses SMCA ON SMCA.Id = SMCCA.SmsMmsCanonicalAddressId" +
                        " WHERE SMC.AndroidConversationId is NULL " +
                        "   AND SMC.RegisteredDeviceId = @RegisteredDeviceId" +
                            " ORDER BY Date DESC";

            return Connection.Query<SmsMmsConversationEntity, SmsMmsCanonicalAddressEntity, SmsMmsConversationEntity>(
                query,
                (conversation, address) =>
                {
                    // The rows are folded into one entity per conversation id, exactly as in
                    // GetAllByRegisteredDeviceIdOrderByDateDesc.
                    if (!conversationDictionary.TryGetValue(conversation.Id, out var conversationEntry))
                    {
                        conversationEntry = conversation;
                        conversationEntry.Addresses = new List<SmsMmsCanonicalAddressEntity>();
                        conversationDictionary.Add(conversation.Id, conversationEntry);
                    }

                    conversationEntry.Addresses.Add(address);
                    return conversationEntry;
                },
                new
                {
                    RegisteredDeviceId = registeredDeviceId
                }
            ).Distinct();
        }

        /// <summary>
        /// This is offset paging. For example, count 20 with offset 40 returns the 41st to 60th
        /// newest conversations. Unlike the join-based methods, it also returns conversations that
        /// have no addresses, each with an empty list.
        /// </summary>
        public IEnumerable<SmsMmsConversationEntity> GetByRegisteredDeviceIdAndCountOrderByDateDesc(uint registeredDeviceId, int count, int offset = 0)
        {
            var query = "SELECT * FROM " + TableName + " WHERE RegisteredDeviceId = @RegisteredDeviceId ORDER BY Date DESC LIMIT @Count OFFSET @Offset";

            var result = Connection.Query<SmsMmsConversationEntity>(query, new
            {
                RegisteredDeviceId = registeredDeviceId,
                Count = count,
                Offset = offset
            }).ToArray();

            SetAddressesToConversation(result);

            return result;
        }

        /// <summary>
        /// This is date-based paging: pass the Date of the last conversation already shown to get
        /// the next older page. The comparison is strict, so a conversation whose Date equals
        /// olderThan is not returned.
        /// </summary>
        public IEnumerable<SmsMmsConversationEntity> GetOlderThanByRegisteredDeviceIdAndCountOrderByDateDesc(uint registeredDeviceId, int count, DateTime olderThan)
        {
            var query = "SELECT * FROM " + TableName 
                        + " WHERE " 
                        + " RegisteredDeviceId = @RegisteredDeviceId " 
                        + "   AND Date < @DateOffset " 
                        + "ORDER BY Date DESC" 
                        + " LIMIT @Count";

            var result = Connection.Query<SmsMmsConversationEntity>(query, new
            {
                RegisteredDeviceId = registeredDeviceId,
                Count = count,
                DateOffset = olderThan
            }).ToArray();

            SetAddressesToConversation(result);

            return result;
        }

        /// <summary>
        /// Both ids must match, so a conversation id that belongs to another device yields null.
        /// </summary>
        public SmsMmsConversationEntity GetByRegisteredDeviceIdAndConversationId(uint registeredDeviceId, uint conversationId)
        {
            var query = "SELECT" +
                        "  * " +
                        " FROM " + TableName +
                        "  WHERE " +
                        "  RegisteredDeviceId = @RegisteredDeviceId " +
                        "   AND Id = @Id";

            var result = Connection.QueryFirstOrDefault<SmsMmsConversationEntity>(query,
                new
                {
                    RegisteredDeviceId = registeredDeviceId,
                    Id = conversationId
                }
            );

            if (result == null)
                return null;

            // A second query loads the linked addresses only after the conversation row has been
            // found.
            var queryAddresses = "SELECT" +
                                 "  SMCA.* " +
                                 " FROM " +
                                 "  SmsMmsConversationCanonicalAddress SMCCA " +
                                 "  INNER JOIN SmsMmsCanonicalAddresses SMCA ON SMCCA.SmsmmsCanonicalAddressId = SMCA.Id" +
                                 " " +
                                 "WHERE SmsMmsConversationId = @SmsMmsConversationId";

            result.Addresses = Connection.Query<SmsMmsCanonicalAddressEntity>(
                queryAddresses,
                new
                {
                    SmsMmsConversationId = result.Id
                }
            ).ToList();

            return result;
        }

        /// <summary>
        /// The lookup is by the device's own conversation id rather than the database id, and
        /// addresses are loaded the same way as in GetByRegisteredDeviceIdAndConversationId.
        /// </summary>
        public SmsMmsConversationEntity GetByRegisteredDeviceAndAndroidConversationId(uint registeredDeviceId, long androidConversationId)
        {
            var query = "SELECT" +
                        "  * " +
                        " FROM " + TableName +
                        "  WHERE " +
                        "  RegisteredDeviceId = @RegisteredDeviceId " +
                        "   AND AndroidConversationId = @AndroidConversationId";

            var result = Connection.QueryFirstOrDefault<SmsMmsConversationEntity>(query,
                new
                {
                    RegisteredDeviceId = registeredDeviceId,
                    AndroidConversationId = androidConversationId
                }
            );

            if (result == null)
                return null;

            var queryAddresses = "SELECT" +
                                 "  SMCA.* " +
                                 " FROM " +
                                 "  SmsMmsConversationCanonicalAddress SMCCA " +
                                 "  INNER JOIN SmsMmsCanonicalAddresses SMCA ON SMCCA.SmsmmsCanonicalAddressId = SMCA.Id" +
                                 " " +
                                 "WHERE SmsMmsConversationId = @SmsMmsConversationId";

            result.Addresses = Connection.Query<SmsMmsCanonicalAddressEntity>(
                queryAddresses,
                new
                {
                    SmsMmsConversationId = result.Id
                }
            ).ToList();

            return result;
        }

        /// <summary>
        /// Gives the highest AndroidConversationId among flagged rows. When no flagged row exists,
        /// max returns NULL, the nullable read gives null, and the method reports -1.
        /// </summary>
        public long GetRegisteredDeviceLastIncrementalSyncConversationId(uint registeredDeviceId)
        {
            var query = "SELECT max(AndroidConversationId) " +
                        "FROM " + TableName +
                        " WHERE RegisteredDeviceId = @RegisteredDeviceId " +
                        "AND IncrementalSyncFlag = 1";

            var result = Connection.ExecuteScalar<uint?>(query, new
            {
                RegisteredDeviceId = registeredDeviceId,
            });

            if (result == null)
                return -1;

            return (long)result;
            }


        /// <summary>
        /// Gives the newest Date among flagged rows. With no flagged rows, max is NULL and Dapper
        /// returns default(DateTime) instead of a sentinel.
        /// </summary>
        public DateTime GetRegisteredDeviceLastIncrementalSyncConversationDate(uint registeredDeviceId)
        {
            var query = "SELECT max(Date) " +
                        "FROM " + TableName +
                        " WHERE RegisteredDeviceId = @RegisteredDeviceId " +
                        "AND IncrementalSyncFlag = 1";

            return Connection.ExecuteScalar<DateTime>(query, new
            {
                RegisteredDeviceId = registeredDeviceId,
            });
        }


        /// <summary>
        /// Mirrors the last-id query with min. With no flagged rows the result is -1; for example,
        /// flagged ids 7, 12 and 30 give 7.
        /// </summary>
        public long GetRegisteredDeviceFirstIncrementalSyncConversationId(uint registeredDeviceId)
        {
            var query = "SELECT min(AndroidConversationId) " +
                        "FROM " + TableName +
                        " WHERE RegisteredDeviceId = @RegisteredDeviceId " +
                        "AND IncrementalSyncFlag = 1";

            var result = Connection.ExecuteScalar<uint?>(query, new
            {
                RegisteredDeviceId = registeredDeviceId,
            });

            if (result == null)
                return -1;

            return (long)result;
        }


        /// <summary>
        /// Gives the oldest flagged Date. With no flagged rows the result is default(DateTime), as
        /// in the last-date query.
        /// </summary>
        public DateTime GetRegisteredDeviceFirstIncrementalSyncConversationDate(uint registeredDeviceId)
        {
            var query = "SELECT min(Date) " +
                        "FROM " + TableName +
                        " WHERE RegisteredDeviceId = @RegisteredDeviceId " +
                        "AND IncrementalSyncFlag = 1";

            return Connection.ExecuteScalar<DateTime>(query, new
            {
                RegisteredDeviceId = registeredDeviceId,
            });
        }

        /// <summary>
        /// count(*) always returns a number, so no null handling is needed; 0 means no flagged
        /// rows. The value is read as uint and widened to long.
        /// </summary>
        public long GetRegisteredDeviceIncrementalSyncConversationCount(uint registeredDeviceId)
        {
            var query = "SELECT count(*) " +
                        "FROM " + TableName +
                        " WHERE RegisteredDeviceId = @RegisteredDeviceId " +
                        "AND IncrementalSyncFlag = 1";

            return Connection.ExecuteScalar<uint>(query, new
            {
                RegisteredDeviceId = registeredDeviceId,
            });
        }

        /// <summary>
        /// Inserts one link row. The scalar result is discarded, and the transaction must be the
        /// caller's open transaction when the caller is inside one.
        /// </summary>
        private void AddAddressToConversation(uint smsMmsConversationId, uint smsMmsCanonicalAddressId, IDbTransaction transaction = null)
        {
            var query = "INSERT INTO " + SmsMmsConversationCanonicalAddressTableName +
                           " (SmsMmsConversationId, SmsMmsCanonicalAddressId) " +
                           " VALUES (@SmsMmsConversationId, @SmsMmsCanonicalAddressId)";

            Connection.ExecuteScalar<uint>(query,
                new
                {
                    SmsMmsConversationId = smsMmsConversationId,
                    SmsMmsCanonicalAddressId = smsMmsCanonicalAddressId
                },
                transaction
            );
        }

        /// <summary>
        /// Runs one query per conversation, so a page of 20 conversations costs 20 extra queries.
        /// Each conversation's Addresses is replaced even when the list comes back empty.
        /// </summary>
        private void SetAddressesToConversation(IEnumerable<SmsMmsConversationEntity> conversations)
        {
            foreach (var conversation in conversations)
            {
                // SELECT * also returns the link table's columns, and Dapper maps only the columns
                // whose names match address entity members.
                var query = "SELECT * " +
                               "FROM SmsMmsConversationCanonicalAddress SMCCA " +
                                 " INNER JOIN SmsMmsCanonicalAddresses SMCA ON SMCA.Id = SMCCA.SmsMmsCanonicalAddressId " +
                                 " WHERE SMCCA.SmsMmsConversationId = @ConversationId";

                var addresses = Connection.Query<SmsMmsCanonicalAddressEntity>(query,
                    new
                    {
                        ConversationId = conversation.Id
                    }
                );

                conversation.Addresses = addresses.ToList();
            }
        }

        /// <summary>
        /// These are the columns written for a conversation row. Id and Addresses are not among
        /// them; addresses reach the database only through the link rows in AddWithAddresses.
        /// </summary>
        protected override ContentValues GetContentValues(SmsMmsConversationEntity entity)
        {
            var returnVal = new ContentValues();

            returnVal.Put("RegisteredDeviceId", entity.RegisteredDeviceId);
            returnVal.Put("AndroidConversationId", entity.AndroidConversationId);
            returnVal.Put("Read", entity.Read);
            returnVal.Put("Date", entity.Date);
            returnVal.Put("MessageCount", entity.MessageCount);
            returnVal.Put("LastMessagePreview", entity.LastMessagePreview);
            returnVal.Put("LastMessageAndroidId", entity.LastMessageAndroidId);
            returnVal.Put("LastMessageType", entity.LastMessageType);
            // This flag is what every incremental-sync aggregate above filters on.
            returnVal.Put("IncrementalSyncFlag", entity.IncrementalSyncFlag);

            return returnVal;
        }
    }
}
