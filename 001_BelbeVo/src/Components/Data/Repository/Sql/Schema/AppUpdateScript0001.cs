/*
 * Builds the schema script that stores SMS/MMS data per registered device: conversations,
 * canonical addresses, a join table linking the two, messages and MMS parts. Each statement is
 * added in order to a SqliteBatchSqlBuilder, and the whole batch is returned as one string that is
 * rebuilt on every read of UpdateScript. Referenced tables are created before the tables that
 * point to them. Every foreign key uses ON DELETE CASCADE, so where SQLite enforces foreign keys,
 * removing a device row takes its conversations, messages and parts with it.
 */
using IntercomLib.Data.Repository.Sql;

namespace BelbeVo.Components.Data.Repository.Sql.Schema
{
  public static class AppUpdateScript0001
  {
    public static string UpdateScript => BuildUpdateScript();

    private static string BuildUpdateScript()
    {
      #region SqlFactoryAppUpdate0001
      var batchSqlBuilder = new SqliteBatchSqlBuilder();

      batchSqlBuilder.AddSqlStatement(
        @"CREATE TABLE SmsMmsConversations (
  Id INTEGER PRIMARY KEY,
  RegisteredDeviceId int NOT NULL,
  AndroidConversationId int,
  Read int NOT NULL,
  Date datetime NOT NULL,
  MessageCount int NOT NULL,
  LastMessagePreview text,
  IncrementalSyncFlag int NOT NULL,
FOREIGN KEY(RegisteredDeviceId) REFERENCES RegisteredDevices(Id) ON DELETE CASCADE);");

      batchSqlBuilder.AddSqlStatement(
        @"CREATE TABLE SmsMmsCanonicalAddresses (
  Id INTEGER PRIMARY KEY,
  RegisteredDeviceId int NOT NULL,
  AndroidCanonicalAddressId int,
  Address varchar NOT NULL,
  DisplayName text,
FOREIGN KEY(RegisteredDeviceId) REFERENCES RegisteredDevices(Id) ON DELETE CASCADE);");

      // The composite primary key allows each conversation-address pair only once.
      batchSqlBuilder.AddSqlStatement(
        @"CREATE TABLE SmsMmsConversationCanonicalAddress (
  SmsMmsConversationId int NOT NULL,
  SmsMmsCanonicalAddressId int NOT NULL,
PRIMARY KEY (SmsMmsConversationId, SmsMmsCanonicalAddressId),
FOREIGN KEY(SmsMmsConversationId) REFERENCES SmsMmsConversations(Id) ON DELETE CASCADE,
FOREIGN KEY(SmsMmsCanonicalAddressId) REFERENCES SmsMmsCanonicalAddresses(Id) ON DELETE CASCADE);");

      batchSqlBuilder.AddSqlStatement(
        @"CREATE TABLE SmsMmsMessages (
  Id INTEGER PRIMARY KEY,
  SmsMmsConversationId int NOT NULL,
  AndroidMessageId int,
  MessageFolderType int NOT NULL,
  MessageType int NOT NULL,
  Read int NOT NULL,
  Date datetime NOT NULL,
  Body varchar,
  IncrementalSyncFlag int NOT NULL,
FOREIGN KEY(SmsMmsConversationId) REFERENCES SmsMmsConversations(Id) ON DELETE CASCADE);");

      // ContentType and Data are NOT NULL, so every part insert must supply both.
      batchSqlBuilder.AddSqlStatement(
        @"CREATE TABLE MmsParts (
  Id INTEGER PRIMARY KEY,
  SmsMmsMessageId int NOT NULL,
  AndroidPartId int,
  PartType int NOT NULL,
  ContentType text NOT NULL,
  Data blob NOT NULL,
FOREIGN KEY(SmsMmsMessageId) REFERENCES SmsMmsMessages(Id) ON DELETE CASCADE);");

      return batchSqlBuilder.ToString();
      #endregion //SqlFactoryAppUpdate0001
    }


  }
}
