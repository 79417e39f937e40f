/*
 * Exercises the SQLite data layer and the data objects exchanged with the phone. Each test opens a
 * BeldeRixSqliteContext on a database file in its own temp directory; opening creates the schema.
 * The repository factories, built over the context's connection, then add, query, update and
 * search rows. Later tests push data objects through the XML serializer with the app's object
 * creator registered, and check recipient parsing and phone number matching. Dispose clears
 * SQLite's connection pools before deleting the directory, so pooled connections do not keep the
 * database file open.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Data.Repository.Sql;
using BelbeVo.Components.Icl.Data.Contacts;
using BelbeVo.Components.Icl.Data.Factory;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Util;
using IntercomLib.Data;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Sql;
using IntercomLib.Objects;
using IntercomLib.Objects.Factory;
using IntercomLib.Objects.Serialization.Xml;
using Xunit;

namespace BelbeVo.Tests
{
    public class DataLayerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "belbevo-data-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The file name is fixed, but it sits in a directory unique to each test instance.
        /// </summary>
        private string DbFile => Path.Combine(_dir, "dsmsdb.dat");

        public DataLayerTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            // An IOException on delete is swallowed, so a file still held open only leaves the
            // temp directory behind and does not fail the test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Inserts a minimal enabled device with the given GUID and returns the row id the
        /// repository assigns. The other fields are fixed filler that no test reads back.
        /// </summary>
        private static uint AddDevice(BeldeRixSqliteContext context, string guid)
        {
            return new IclSqlSingletonRepositoryFactory(context.Connection).RegisteredDevicesRepository.Add(new RegisteredDeviceEntity
            {
                DeviceGuid = guid, DeviceName = "Phone", DeviceAddress = "00:11", RegisteredDate = DateTime.Now,
                ConnectionTypeId = 1, Enabled = true
            });
        }

        /// <summary>
        /// Builds an unsaved conversation whose canonical addresses take their Android id from the
        /// address text itself, so every address must parse as a long (a leading plus sign is
        /// accepted). The same address in two conversations therefore carries the same Android id,
        /// which the sharing check below relies on.
        /// </summary>
        private static SmsMmsConversationEntity Conversation(uint deviceId, long androidId, DateTime date, params string[] addresses)
        {
            return new SmsMmsConversationEntity
            {
                RegisteredDeviceId = deviceId, AndroidConversationId = androidId, Date = date, MessageCount = 1,
                LastMessagePreview = "preview " + androidId, LastMessageAndroidId = 7, LastMessageType = (int)MessageType.Sms,
                Addresses = addresses.Select(a => new SmsMmsCanonicalAddressEntity
                    { AndroidCanonicalAddressId = long.Parse(a), Address = a, DisplayName = "N " + a }).ToList()
            };
        }

        [Fact]
        public void NewDatabaseGetsAllScriptsAndIsReopenedAtItsVersion()
        {
            using (var context = new BeldeRixSqliteContext(DbFile))
            {
                // Opening a brand-new file runs the schema scripts: the stored schema version
                // reads 5, and the MmsParts table's CREATE statement contains the PartName column.
                var metadata = new MetadataValues(new IclSqlSingletonRepositoryFactory(context.Connection).MetadataRepository);
                Assert.Equal(5u, metadata.ApplicationDbSchemaVersion);
                Assert.Contains("PartName", new System.Data.SQLite.SQLiteCommand("SELECT sql FROM sqlite_master WHERE name='MmsParts'", context.Connection).ExecuteScalar().ToString());
                AddDevice(context, "dev-1");
            }

            // Running any script again would fail (ALTER TABLE ADD of an existing column).
            using (var context = new BeldeRixSqliteContext(DbFile))
                Assert.NotNull(new IclSqlSingletonRepositoryFactory(context.Connection).RegisteredDevicesRepository.GetRegisteredDeviceByGuid("dev-1"));
        }

        [Fact]
        public void RepositoryCountsChangedRowsAndRemovesAllInsideATransaction()
        {
            using var context = new BeldeRixSqliteContext(DbFile);
            var devices = new IclSqlSingletonRepositoryFactory(context.Connection).RegisteredDevicesRepository;
            AddDevice(context, "dev-1");
            AddDevice(context, "dev-2");
            var device = devices.GetRegisteredDeviceByGuid("dev-1");
            // Update and Remove return the number of rows they changed, one each here.
            Assert.Equal(1, devices.Update(device));
            Assert.Equal(1, devices.Remove(device));
            using (var transaction = context.Connection.BeginTransaction())
            {
                // After the Remove only dev-2 is left, so RemoveAll counts 1. It runs on the
                // caller's transaction, which is committed before GetAll checks that the table is
                // empty.
                Assert.Equal(1, devices.RemoveAll(transaction));
                transaction.Commit();
            }
            Assert.Empty(devices.GetAll());
        }

        [Fact]
        public void StoresConversationsMessagesAndOptionsAndSearchesThem()
        {
            using var context = new BeldeRixSqliteContext(DbFile);
            // This factory supplies the messaging repositories. AddDevice still uses the Icl
            // factory, on the same connection.
            var factory = new BeldeRixSqlSingletonRepositoryFactory(context.Connection);
            var device = AddDevice(context, "dev-1");
            var other = AddDevice(context, "dev-2");
            var conversations = factory.SmsMmsConversationsRepository;

            var older = Conversation(device, 1, new DateTime(2024, 1, 1), "+420800111222");
            var newer = Conversation(device, 2, new DateTime(2024, 2, 1), "+420800111222", "+420800333444");
            conversations.AddWithAddresses(older, factory.CanonicalAddressesRepository);
            conversations.AddWithAddresses(newer, factory.CanonicalAddressesRepository);
            // The third conversation belongs to the other device and must not appear in device 1's
            // page or searches.
            conversations.AddWithAddresses(Conversation(other, 3, new DateTime(2024, 3, 1), "+1555"), factory.CanonicalAddressesRepository);

            // The query is limited to device 1 and sorted newest first, so the Android ids come
            // back as 2 then 1.
            var page = conversations.GetByRegisteredDeviceIdAndCountOrderByDateDesc(device, 10).ToArray();
            Assert.Equal(new long?[] { 2, 1 }, page.Select(x => x.AndroidConversationId));
            Assert.Equal(new[] { "+420800111222", "+420800333444" }, page[0].Addresses.Select(x => x.Address).OrderBy(x => x));
            // An address known by its Android id is shared, not stored twice.
            Assert.Contains(page[1].Addresses.Single().Id, page[0].Addresses.Select(x => x.Id));
            var data = page[0].ToConversationData();
            // ToConversationData takes Id from the Android conversation id (2), LastMessageId from
            // LastMessageAndroidId (7), and one entry per address (2).
            Assert.Equal((2L, 7L, 2), (data.Id.Value, data.LastMessageId.Value, data.Addresses.Length));

            var messages = factory.SmsMmsMessagesRepository;
            // Add returns the new message's repository id, and the searches below report that id
            // back.
            var smsId = messages.Add(new SmsMmsMessageEntity
            {
                SmsMmsConversationId = older.Id, AndroidMessageId = 50, MessageType = MessageType.Sms,
                MessageFolderType = MessageFolderType.Inbox, Date = new DateTime(2024, 1, 1, 10, 0, 0), Body = "See you at the harbour"
            });
            var mms = new SmsMmsMessageEntity
            {
                SmsMmsConversationId = older.Id, AndroidMessageId = 51, MessageType = MessageType.Mms,
                MessageFolderType = MessageFolderType.Sent, Date = new DateTime(2024, 1, 1, 11, 0, 0)
            };
            mms.MmsParts.Add(new MmsPartEntity { AndroidPartId = 1, PartType = MmsPartType.TEXT, ContentType = "text/plain", Data = Encoding.UTF8.GetBytes("lighthouse photo") });
            mms.MmsParts.Add(new MmsPartEntity { AndroidPartId = 2, PartType = MmsPartType.BINARY, ContentType = "image/png", PartName = "a.png", Data = new byte[] { 1, 2, 3 } });
            // AddMmsWithParts stores the message together with both parts, including the binary
            // data and the part name.
            var mmsId = messages.AddMmsWithParts(mms);

            var latest = messages.GetLatestMessagesByConversationIdAndCount(older.Id, 10).ToArray();
            // The latest messages come newest first, so the 11:00 MMS precedes the 10:00 SMS.
            // Index 1 of MmsParts is the second part added, so the parts come back in the order
            // they were added.
            Assert.Equal(new[] { mmsId, smsId }, latest.Select(x => x.Id));
            Assert.Equal(new byte[] { 1, 2, 3 }, latest[0].MmsParts.Single(x => x.PartType == MmsPartType.BINARY).Data);
            Assert.Equal("a.png", latest[0].MmsParts[1].PartName);
            // The message is found by device id, Android conversation id 1, message type and
            // Android message id 50, not by repository ids.
            Assert.Equal("See you at the harbour", messages.GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageIdAndMessageType(device, 1, MessageType.Sms, 50).Body);

            var search = factory.CachedMessageSearchRepository;
            // The search covers SMS bodies and the text parts of MMS messages, and returns the
            // repository id of each hit. The same word searched on the other device finds nothing.
            Assert.Equal(smsId, (uint)search.SearchAllCached(device, "harbour", 10).Single().MessageRepositoryId);
            Assert.Equal(mmsId, (uint)search.SearchConversation(device, older.Id, "lighthouse", 10).Single().MessageRepositoryId);
            Assert.Empty(search.SearchAllCached(other, "harbour", 10));

            var options = factory.RegisteredDeviceOptionsRepository;
            // The options are stored as a raw XML string. Lookup works both by device GUID and by
            // device id, and a device with no options row gives null.
            options.Add(new RegisteredDeviceOptionsEntity { RegisteredDeviceId = device, OptionsConfigData = "<RemoteDeviceOptions />" });
            Assert.Equal("<RemoteDeviceOptions />", options.GetByRegisteredDeviceGuid("dev-1").OptionsConfigData);
            Assert.Null(options.GetByRegisteredDeviceId(other));
        }

        /// <summary>
        /// Registers the app's data object creator under the "IclData" signature and turns off
        /// property value encoding, so values are written as plain XML text.
        /// </summary>
        private static IclObjectXmlSerializer Serializer()
        {
            var factory = new IclObjectFactory();
            factory.RegisterObjectCreator("IclData", new BeldeRixDataObjectCreator());
            return new IclObjectXmlSerializer(factory, PropertyValueEncoding.NoEncoding);
        }

        private static IclObject RoundTrip(IclObject iclObject)
        {
            var serializer = Serializer();
            using var stream = new MemoryStream();
            serializer.Serialize(iclObject, stream);
            // The stream must be rewound after writing, or Deserialize would start reading at its
            // end.
            stream.Position = 0;
            return serializer.Deserialize(stream).IclObject;
        }

        [Fact]
        public void IclDataObjectsSurviveTheSerializer()
        {
            // The preview holds markup characters to check that escaping survives the round trip.
            // The nullable ids must come back with values.
            var conversation = (ConversationIclDataObject)RoundTrip(new ConversationIclDataObject
            {
                DataObject = new ConversationData
                {
                    Id = 4, Read = false, Date = new DateTime(2024, 5, 6, 7, 8, 9), MessageCount = 3, LastMessagePreview = "hi <b>",
                    LastMessageId = 9, LastMessageType = 1,
                    Addresses = new[] { new CanonicalAddressData { Id = 11, ConversationAddress = new RecipientAddress { Address = "+4208", DisplayName = "Ann" } } }
                }
            });
            Assert.Equal((4L, false, 3, "hi <b>", 9L, 1), (conversation.DataObject.Id.Value, conversation.DataObject.Read, conversation.DataObject.MessageCount,
                conversation.DataObject.LastMessagePreview, conversation.DataObject.LastMessageId.Value, conversation.DataObject.LastMessageType.Value));
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), conversation.DataObject.Date);
            Assert.Equal(("Ann", "+4208", 11L), (conversation.DataObject.Addresses[0].ConversationAddress.DisplayName, conversation.DataObject.Addresses[0].ConversationAddress.Address, conversation.DataObject.Addresses[0].Id.Value));

            var contact = new ContactData { Id = 5, DisplayName = "Bob" };
            // The arguments are the number as shown, its normalized form, the custom type, the
            // custom label and the primary flag. After the round trip, GetItemAddress gives the
            // shown number and GetItemAddressType gives the label.
            contact.AddContactItem(new ContactPhoneItem("+420 777", "+420777", (int)PhoneNumberType.TypeCustom, "Boat", true));
            var item = (ContactPhoneItem)((ContactIclDataObject)RoundTrip(new ContactIclDataObject(contact))).DataObject.ContactItems.Single();
            Assert.Equal(("+420 777", "+420777", true, "+420 777", "Boat"), (item.Number, item.NormalizedNumber, item.IsPrimary, item.GetItemAddress, item.GetItemAddressType));

            var sms = new MessageIclDataObject { DataObject = new SmsMessageData { Id = 1, ConversationId = 4, Body = "x" } };
            Assert.Equal("x", ((SmsMessageData)((MessageIclDataObject)RoundTrip(sms)).DataObject).Body);
            // MMS messages only come from the phone: its parts arrive as objects in a list.
            var xml = "<IclData on=\"message.data.valrevio\" v=\"1\" vmin=\"1\"><p n=\"Id\">2</p><p n=\"ConversationId\">4</p><p n=\"MessageType\">1</p>" +
                "<ol n=\"MmsParts\">" + Part(0, "application/smil", "<smil/>") + Part(1, "text/plain", "Hello") + Part(2, "image/png", null) + "</ol></IclData>";
            var mms = (MmsMessageData)((MessageIclDataObject)Serializer().Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))).IclObject).DataObject;
            Assert.Equal(new[] { MmsPartType.SMIL, MmsPartType.TEXT, MmsPartType.BINARY }, mms.MmsParts.Select(x => x.PartType));
            // MmsText is taken from the text part. The binary part's Data comes from a "b" element
            // rather than a "p" element and must read as the bytes 1 and 2.
            Assert.Equal("Hello", mms.MmsText);
            Assert.Equal(new byte[] { 1, 2 }, ((MmsBinaryPartData)mms.MmsParts[2]).Data);
        }

        /// <summary>
        /// Builds one serialized part object in which PartId reuses the type number. Text data is
        /// XML-escaped, and a null text yields a binary data element with fixed content instead.
        /// </summary>
        private static string Part(int type, string contentType, string text) =>
            $"<o n=\"\" s=\"IclData\" on=\"mms-part.data.valrevio\" v=\"1\" vmin=\"1\"><p n=\"PartType\">{type}</p><p n=\"PartId\">{type}</p>" +
            $"<p n=\"ContentType\">{contentType}</p>" + (text == null ? "<b n=\"Data\">AQI=</b>" : $"<p n=\"Data\">{System.Security.SecurityElement.Escape(text)}</p>") + "</o>";

        [Fact]
        public void RecipientsAreParsedAndPhoneNumbersMatched()
        {
            // The input holds a quoted name with escaped quotes before an address in angle
            // brackets, an empty entry between semicolons, a number with spaces, and a newline
            // used as a separator.
            var result = RecipientsHelpers.ParseRecipients("\"Ann \\\"A\\\"\" <+420800123456>;  ;+420 800 654 321" + Environment.NewLine + "ahoy");
            // The empty entry is dropped and the spaced number keeps its spaces. The entry that is
            // not a number stays among all recipients and is also listed as invalid.
            Assert.Equal(new[] { "+420800123456", "+420 800 654 321", "ahoy" }, result.AllRecipients.Select(x => x.Address));
            Assert.Equal("Ann \"A\"", result.AllRecipients.First().DisplayName);
            Assert.Equal(new[] { "ahoy" }, result.InvalidRecipients.Select(x => x.Address));

            // Numbers that differ only in spacing match; one differing last digit does not.
            Assert.True(PhoneNumberHelpers.IsPhoneNumberExactOrNsnMatch("+420 800 123 456", "+420800123456"));
            Assert.False(PhoneNumberHelpers.IsPhoneNumberExactOrNsnMatch("+420800123456", "+420800123457"));
        }
    }
}
