/*
 * Stores and reads SMS and MMS messages through Dapper queries on the base class connection,
 * keeping MMS parts in MmsParts. An MMS is written through AddMmsWithParts, which inserts the
 * message with the base Add and then its parts, all under one transaction. Reads that return
 * message lists finish with SetMmsPartsToMessage, which attaches parts to the MMS entries. Paging
 * reads walk a conversation by the (Date, Id) pair, and the sync lookups report the highest
 * Android id stored with the incremental-sync flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Dapper;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Data.Repository.Interfaces;
using IntercomLib.Data.Repository;
using IntercomLib.Data.Repository.Sql;
using LogLib;

namespace BelbeVo.Components.Data.Repository.Sql
{
  public class SmsMmsMessagesSqlRepository : SqlRepositoryBase<SmsMmsMessageEntity>, ISmsMmsMessagesRepository
  {
    public static string TableNameString => "SmsMmsMessages";


    public SmsMmsMessagesSqlRepository(DbConnection databaseConnection) : base(databaseConnection)
    {
    }

    /// <summary>
    /// Saves an MMS and its parts as one unit. When the caller passes a transaction, the caller
    /// owns commit, rollback and disposal, and this method only joins it. Otherwise the method
    /// opens its own transaction, commits on success, rolls back on any failure and disposes it.
    /// Returns the new message row Id from Add.
    /// </summary>
    public uint AddMmsWithParts(SmsMmsMessageEntity smsMmsMessage, IDbTransaction transaction = null)
    {
      // The guard runs before any transaction is opened, so a non-MMS entity leaves nothing to
      // undo.
      if (smsMmsMessage.MessageType != MessageType.Mms)
      {
        throw new Exception("Only MMS message types can be stored including parts.");
      }

      var useTransaction = transaction ?? Connection.BeginTransaction();
      try
      {
        // The Id returned here becomes the foreign key of each part below.
        var smsMmsMessageId = Add(smsMmsMessage, useTransaction);

        foreach (var mmsPart in smsMmsMessage.MmsParts)
        {
          var partEntity = new MmsPartEntity
          {
            SmsMmsMessageId = smsMmsMessageId,
            AndroidPartId = mmsPart.AndroidPartId,
            ContentType = mmsPart.ContentType,
            PartType = mmsPart.PartType,
            PartName = mmsPart.PartName,
            Data = mmsPart.Data
          };

          AddMmsPartEntity(partEntity, useTransaction);
        }

        if (transaction == null)
        {
          useTransaction.Commit();
        }

        return smsMmsMessageId;
      }
      catch (Exception)
      {
        if (transaction != null)
        {
          throw;
        }

        useTransaction.Rollback();
        throw;
      }
      finally
      {
        if (transaction == null)
        {
          useTransaction.Dispose();
        }
      }
    }


    /// <summary>
    /// Returns up to count messages of one conversation, newest first. It has no Id tie-breaker, so
    /// messages that share a Date come back in no set order.
    /// </summary>
    public IEnumerable<SmsMmsMessageEntity> GetLatestMessagesByConversationIdAndCount(uint repositoryConversationId,
      uint count)
    {
      var messages = Connection.Query<SmsMmsMessageEntity>(@"SELECT
  Id,
  SmsMmsConversationId,
  AndroidMessageId,
  MessageFolderType,
  MessageType,
  Read,
  Date,
  Body,
 IncrementalSyncFlag
 FROM " + TableName + @"
 WHERE SmsMmsConversationId = @SmsMmsConversationId ORDER BY Date DESC LIMIT @Count", new
   {
     SmsMmsConversationId = repositoryConversationId,
     Count = count
   }).ToArray();

      // The results were materialised with ToArray so that the parts set here stay on the same
      // objects that are returned.
      SetMmsPartsToMessage(messages);

      return messages;
    }

    /// <summary>
    /// Pages backwards from a cursor. With an Id, the cursor is the pair (Date, Id): for a cursor
    /// at Date D and Id 50, rows with Date &lt; D, or with Date = D and Id &lt; 50, qualify.
    /// Without an Id only Date &lt; D counts, so other messages that share D are skipped.
    /// </summary>
    public IEnumerable<SmsMmsMessageEntity> GetOlderThanByConversationIdAndCountOrderByDateDesc(
      uint repositoryConversationId, uint count, DateTime olderThan, long? olderThanMessageRepositoryId = null)
    {
      var queryBuilder = new StringBuilder();
      queryBuilder.Append(@"SELECT
  M.*
 FROM " + TableName + " M WHERE M.SmsMmsConversationId = @SmsMmsConversationId AND (");

      queryBuilder.Append(" M.Date < @DateOffset");

      if (olderThanMessageRepositoryId.HasValue)
      {
        queryBuilder.Append(" OR (M.Date = @DateOffset AND M.Id < @MessageRepositoryId)");
      }

      // Ordering by Date and then Id matches the cursor pair, so each page continues exactly after
      // its last row.
      queryBuilder.Append(") ORDER BY M.Date DESC, M.Id DESC LIMIT @Count");

      var messages = Connection.Query<SmsMmsMessageEntity>(queryBuilder.ToString(), new
      {
        SmsMmsConversationId = repositoryConversationId,
        Count = count,
        DateOffset = olderThan,
        MessageRepositoryId = olderThanMessageRepositoryId
      }).ToArray();

      SetMmsPartsToMessage(messages);

      return messages;
    }

    /// <summary>
    /// Mirror of the older-than query for paging forward: it takes rows after (Date, Id) in
    /// ascending order, so the first row is the one right after the cursor.
    /// </summary>
    public IEnumerable<SmsMmsMessageEntity> GetNewerThanByConversationIdAndCountOrderByDateAsc(
      uint repositoryConversationId, uint count, DateTime newerThan, long? newerThanMessageRepositoryId = null)
    {
      var queryBuilder = new StringBuilder();
      queryBuilder.Append(@"SELECT
  M.*
 FROM " + TableName + " M WHERE M.SmsMmsConversationId = @SmsMmsConversationId AND (");

      queryBuilder.Append(" M.Date > @DateOffset");

      if (newerThanMessageRepositoryId.HasValue)
      {
        queryBuilder.Append(" OR (M.Date = @DateOffset AND M.Id > @MessageRepositoryId)");
      }

      queryBuilder.Append(") ORDER BY M.Date ASC, M.Id ASC LIMIT @Count");

      var messages = Connection.Query<SmsMmsMessageEntity>(queryBuilder.ToString(), new
      {
        SmsMmsConversationId = repositoryConversationId,
        Count = count,
        DateOffset = newerThan,
        MessageRepositoryId = newerThanMessageRepositoryId
      }).ToArray();

      SetMmsPartsToMessage(messages);

      return messages;
    }

    /// <summary>
    /// Returns the highest AndroidMessageId among this conversation's rows that have
    /// IncrementalSyncFlag = 1 and MessageType stored as 0. max over no rows yields NULL, which
    /// maps to a null uint? and is reported as -1.
    /// </summary>
    public long GetConversationLastIncrementalSyncSmsId(uint repositoryConversationId)
    {
      var androidMessageId = Connection.ExecuteScalar<uint?>(@"SELECT
  max(AndroidMessageId)
 FROM " + TableName + @" WHERE SmsMmsConversationId = @ConversationId AND IncrementalSyncFlag = 1 AND MessageType = 0",
        new
        {
          ConversationId = repositoryConversationId
        });

      if (!androidMessageId.HasValue)
      {
        return -1;
      }

      return androidMessageId.Value;
    }

    /// <summary>
    /// Same as the previous method for rows stored with MessageType 1; returns -1 when there are
    /// none.
    /// </summary>
    public long GetConversationLastIncrementalSyncMmsId(uint repositoryConversationId)
    {
      var androidMessageId = Connection.ExecuteScalar<uint?>(@"SELECT
  max(AndroidMessageId)
 FROM " + TableName + @" WHERE SmsMmsConversationId = @ConversationId AND IncrementalSyncFlag = 1 AND MessageType = 1",
        new
        {
          ConversationId = repositoryConversationId
        });

      if (!androidMessageId.HasValue)
      {
        return -1;
      }

      return androidMessageId.Value;
    }

    /// <summary>
    /// Counts every flagged row of the conversation regardless of type; a conversation with no
    /// flagged rows gives 0.
    /// </summary>
    public long GetConversationIncrementalSyncMessageCount(uint repositoryConversationId)
    {
      return Connection.ExecuteScalar<uint>(@"SELECT
  count(*)
 FROM " + TableName + @" WHERE SmsMmsConversationId = @ConversationId AND IncrementalSyncFlag = 1",
        new
        {
          ConversationId = repositoryConversationId
        });
    }

    /// <summary>
    /// Resolves a message by device and Android conversation id through the conversations join.
    /// There is no MessageType filter, so when two rows share the AndroidMessageId, the row
    /// returned is whichever the query yields first. Parts are not loaded.
    /// </summary>
    public SmsMmsMessageEntity GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageId(
      uint registeredDeviceId, long androidConversationId, long androidMessageId)
    {
      var query = new StringBuilder(@"SELECT
  M.*
   FROM " + TableName + @" M
 INNER JOIN " +
                      SmsMmsConversationsSqlRepository.TableNameString +
                      @" C ON C.Id = M.SmsMmsConversationId
 WHERE
   C.RegisteredDeviceId = @RegisteredDeviceId
  AND C.AndroidConversationId = @AndroidConversationId
   AND M.AndroidMessageId = @AndroidMessageId");

      return Connection.QueryFirstOrDefault<SmsMmsMessageEntity>(query.ToString(),
        new
        {
          RegisteredDeviceId = registeredDeviceId,
          AndroidConversationId = androidConversationId,
          AndroidMessageId = androidMessageId,
        });
    }

    /// <summary>
    /// Same lookup, narrowed by MessageType passed as its int value to match the column. Returns
    /// null when no row matches and does not load parts.
    /// </summary>
    public SmsMmsMessageEntity GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageIdAndMessageType(
      uint registeredDeviceId, long androidConversationId, MessageType messageType, long androidMessageId)
    {
      var query = new StringBuilder(@"SELECT
  M.*
   FROM " + TableName + @" M
 INNER JOIN " +
                      SmsMmsConversationsSqlRepository.TableNameString +
                      @" C ON C.Id = M.SmsMmsConversationId
 WHERE
   C.RegisteredDeviceId = @RegisteredDeviceId
  AND C.AndroidConversationId = @AndroidConversationId
   AND M.MessageType = @MessageType
   AND M.AndroidMessageId = @AndroidMessageId");

      return Connection.QueryFirstOrDefault<SmsMmsMessageEntity>(query.ToString(),
        new
        {
          RegisteredDeviceId = registeredDeviceId,
          AndroidConversationId = androidConversationId,
          MessageType = (int)messageType,
          AndroidMessageId = androidMessageId
        });
    }

    /// <summary>
    /// Loads one message by its row Id. Returns null when the row is absent, and attaches parts
    /// only when the message is an MMS.
    /// </summary>
    public SmsMmsMessageEntity GetByIdWithMmsParts(long messageRepositoryId)
    {
      var message = Connection.QueryFirstOrDefault<SmsMmsMessageEntity>(@"SELECT *
   FROM " + TableName + @"
 WHERE Id = @MessageRepositoryId", new
      {
        MessageRepositoryId = messageRepositoryId
      });

      if (message != null)
      {
        SetMmsPartsToMessage(new[] { message });
      }

      return message;
    }

    /// <summary>
    /// Lists a conversation's messages that have no AndroidMessageId yet, oldest first, found
    /// through the device and Android conversation id; parts are not loaded.
    /// </summary>
    public IEnumerable<SmsMmsMessageEntity> GetMessagesWithNullAndroidMessageIdByAndroidConversationId(
      uint registeredDeviceId, long androidConversationId)
    {
      return Connection.Query<SmsMmsMessageEntity>(@"SELECT
  M.*
FROM " + TableName + @" M
 INNER JOIN " +
                                                       SmsMmsConversationsSqlRepository.TableNameString + @" C" +
                                                       " ON C.Id = M.SmsMmsConversationId WHERE " +
                                                       "  AndroidMessageId is NULL" +
                                                       "  AND C.RegisteredDeviceId = @RegisteredDeviceId" +
                                                       "  AND C.AndroidConversationId = @AndroidConversationId" +
                                                       " ORDER BY M.Date ASC ",
          new
          {
            RegisteredDeviceId = registeredDeviceId
          , AndroidConversationId = androidConversationId
          });
    }

    /// <summary>
    /// Deletes every message of the conversation; their MmsParts rows go through the ON DELETE
    /// CASCADE key where SQLite enforces foreign keys.
    /// </summary>
    public void RemoveAllForSmsMmsConversationId(long repositoryConversationId)
    {
      var sqlParams = new
      {
        SmsMmsConversationId = repositoryConversationId
      };
      var sql = @"DELETE FROM " + TableName + @" WHERE SmsMmsConversationId = @SmsMmsConversationId";
      Connection.Execute(sql, sqlParams);
    }

    /// <summary>
    /// Builds the column values for the message row. Id is left out, enums are stored as int values
    /// to match the int columns, and parts are written separately by AddMmsWithParts.
    /// </summary>
    protected override ContentValues GetContentValues(SmsMmsMessageEntity entity)
    {
      var contentValues = new ContentValues();
      contentValues.Put(nameof(entity.SmsMmsConversationId), entity.SmsMmsConversationId);
      contentValues.Put(nameof(entity.AndroidMessageId), entity.AndroidMessageId);
      contentValues.Put(nameof(entity.MessageFolderType), (int)entity.MessageFolderType);
      contentValues.Put(nameof(entity.MessageType), (int)entity.MessageType);
      contentValues.Put(nameof(entity.Read), entity.Read);
      contentValues.Put(nameof(entity.Date), entity.Date);
      contentValues.Put(nameof(entity.Body), entity.Body);
      contentValues.Put(nameof(entity.IncrementalSyncFlag), entity.IncrementalSyncFlag);

      return contentValues;
    }

    protected override string TableName => TableNameString;

    /// <summary>
    /// Issues one MmsParts query per MMS message; non-MMS entries are skipped and keep their
    /// existing MmsParts value.
    /// </summary>
    private void SetMmsPartsToMessage(IEnumerable<SmsMmsMessageEntity> messages)
    {
      foreach (var message in messages)
      {
        if (message.MessageType != MessageType.Mms)
        {
          continue;
        }

        var mmsParts = Connection.Query<MmsPartEntity>("SELECT * FROM MmsParts " +
                                                       " WHERE SmsMmsMessageId = @SmsMmsMessageId",
          new
          {
            SmsMmsMessageId = message.Id
          });

        message.MmsParts = mmsParts.ToList();
      }
    }

    private void AddMmsPartEntity(MmsPartEntity mmsPart, IDbTransaction transaction)
    {
      // Passing the transaction puts each part insert in the same unit as its message, so a failed
      // part also undoes the message.
      Connection.ExecuteScalar<uint>(@"INSERT INTO MmsParts (SmsMmsMessageId, AndroidPartId, PartType, ContentType, PartName, Data) " +
                                     @" VALUES (@SmsMmsMessageId, @AndroidPartId, @PartType, @ContentType, @PartName, @Data)", new
      {
        SmsMmsMessageId = mmsPart.SmsMmsMessageId,
        AndroidPartId = mmsPart.AndroidPartId,
        PartType = mmsPart.PartType,
        ContentType = mmsPart.ContentType,
        PartName = mmsPart.PartName,
        Data = mmsPart.Data
      }, transaction);
    }
  }
}
