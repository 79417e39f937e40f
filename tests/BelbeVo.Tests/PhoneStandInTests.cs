using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using BelbeVo.Components.Data.CallLog;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl.Commands;
using BelbeVo.Components.Icl.Commands.Factory;
using BelbeVo.Components.Icl.Data.Factory;
using IntercomLib.Communication.IO;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Commands.Icl;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Factory;
using IntercomLib.Objects.Serialization.Xml;
using PhoneStandIn;
using Xunit;

namespace BelbeVo.Tests
{
    // The client's requests go to the phone stand-in (with its shipped data) over loopback; what it
    // sends back is read with the client's object creators, as the client reads it (not executed).
    [Collection("Log")]
    public class PhoneStandInTests : IDisposable
    {
        private readonly Phone _phone = new Phone(new PhoneOptions { DataFile = Path.Combine(AppContext.BaseDirectory, "phone-data.json") });
        private readonly TcpClient _client = new TcpClient { ReceiveTimeout = 10000 };
        private readonly IclStreamReaderWriter _stream;
        private readonly IclObjectXmlSerializer _serializer;

        public PhoneStandInTests()
        {
            var factory = new IclObjectFactory();
            factory.RegisterObjectCreator(IclCommand.ObjectSignatureString, new BeldeRixCommandCreator(null));
            factory.RegisterObjectCreator(IclCommandResult.ObjectSignatureString, new BeldeRixCommandResultCreator(null));
            factory.RegisterObjectCreator(IclDataObject.ObjectSignatureString, new BeldeRixDataObjectCreator());
            _serializer = new IclObjectXmlSerializer(factory, PropertyValueEncoding.WrapWithCData);
            _phone.Start();
            _client.Connect("127.0.0.1", _phone.Port);
            _stream = new IclStreamReaderWriter(_client.GetStream());
            _stream.WriteLine("ICLDATA-BeldeRix;PVER:1;");
            Assert.Equal("200 OK", _stream.ReadLine());
            Send(new HelloCommand("pc", "PC", 3, 2, 1, new HelloParameters(), true));
            Assert.IsType<HelloCommandResult>(Read<HelloCommandResult>());
        }

        public void Dispose()
        {
            _client.Close();
            _phone.Dispose();
        }

        private void Send(IclObject iclObject)
        {
            using (var data = new MemoryStream())
            {
                _serializer.Serialize(iclObject, data);
                _stream.WriteDataBlock(data.ToArray(), true);
            }
        }

        /// <summary>The next object, as the client's creators build it (the sender's version aside).</summary>
        private T Read<T>() where T : IclObject => Read<T>(out _);

        private T Read<T>(out int version) where T : IclObject
        {
            var received = _serializer.Deserialize(new MemoryStream(_stream.ReadDataBlock()));
            version = received.Version;
            return Assert.IsType<T>(received.IclObject);
        }

        private T ReadResult<T>(IclCommand request, int statusCode = 0) where T : IclCommandResult
        {
            var result = Read<T>();
            Assert.Equal((request.Guid, statusCode), (result.SourceCommandGuid, result.StatusCode));
            return result;
        }

        [Fact]
        public void ConversationsComeNewestFirstAndAPositionGetsTheNewerAndOlderPages()
        {
            var fresh = new ConversationsUpdateRequestCommand { LastConversationId = -1, LastConversationDate = DateTime.MinValue };
            Send(fresh);
            var all = Read<ConversationsUpdateRequestDataCommand>();
            Assert.Equal(ConversationsUpdateDirection.Newer, all.Direction);
            Assert.Equal(new long?[] { 3, 1, 2 }, all.DataObjects.Select(c => c.DataObject.Id));
            ReadResult<ConversationsUpdateRequestCommandResult>(fresh);
            var alice = all.DataObjects.ElementAt(1).DataObject;
            Assert.Equal("Alice Novak", alice.Addresses.Single().ConversationAddress.DisplayName);
            Assert.Equal((3, "Photo from the trip", 1), (alice.MessageCount, alice.LastMessagePreview, alice.LastMessageType));

            // The client knows conversation 1 only: 3 is newer, 2 older.
            var paged = new ConversationsUpdateRequestCommand
            {
                LastConversationId = 1, LastConversationDate = alice.Date, KnownConversationCount = 1,
                FirstConversationId = 1, FirstConversationDate = alice.Date
            };
            Send(paged);
            var newer = Read<ConversationsUpdateRequestDataCommand>();
            Assert.Equal((ConversationsUpdateDirection.Newer, 3L), (newer.Direction, newer.DataObjects.Single().DataObject.Id.Value));
            var older = Read<ConversationsUpdateRequestDataCommand>();
            Assert.Equal((ConversationsUpdateDirection.Older, 2L), (older.Direction, older.DataObjects.Single().DataObject.Id.Value));
            ReadResult<ConversationsUpdateRequestCommandResult>(paged);
        }

        [Fact]
        public void NewMessagesComeWithTheMmsPartsAndASentSmsShowsUpInALaterUpdate()
        {
            var request = new ConversationMessagesUpdateRequestCommand { ConversationId = 1, LastSmsId = -1, LastMmsId = -1, RefreshNonce = 7 };
            Send(request);
            var data = Read<ConversationMessagesUpdateRequestDataCommand>(out var version);
            // Version 2 with IsLastInBatch 1: the client asks for no further page.
            Assert.Equal((2, 1, 7L), (version, data.IsLastInBatch, data.GetPropertyValues().GetPropertyValueAsLong("RefreshNonce", -1)));
            var messages = data.DataObjects.Select(m => m.DataObject).ToArray();
            Assert.Equal("Yes, see you at ten.", ((SmsMessageData)messages[1]).Body);
            var parts = ((MmsMessageData)messages[2]).MmsParts.ToArray();
            Assert.IsType<MmsSmilPartData>(parts[0]);
            Assert.Equal("Photo from the trip", ((MmsTextPartData)parts[1]).Text);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, ((MmsBinaryPartData)parts[2]).Data.Take(4));
            Assert.Equal(3, ReadResult<ConversationMessagesUpdateRequestCommandResult>(request).TotalMessagesProcessed);

            var sms = new SendSmsCommand { Recipients = new[] { "+420123456789" }, Body = "On my way", MessageId = 42 };
            Send(sms);
            var pushed = Read<ConversationMessageOnlineUpdateDataCommand>().DataObjects.Single();
            Assert.Equal(1, pushed.ConversationIclDataObject.DataObject.Id);
            Assert.Equal(42, ReadResult<SendSmsCommandResult>(sms).MessageId);

            var later = new ConversationMessagesUpdateRequestCommand { ConversationId = 1, LastSmsId = 2, LastMmsId = 1 };
            Send(later);
            var sent = (SmsMessageData)Read<ConversationMessagesUpdateRequestDataCommand>().DataObjects.Single().DataObject;
            Assert.Equal(("On my way", MessageFolderType.Sent, pushed.MessageIclDataObject.DataObject.Id), (sent.Body, sent.MessageFolderType, sent.Id));
            ReadResult<ConversationMessagesUpdateRequestCommandResult>(later);

            // A console line delivers an incoming SMS from a new number into a new conversation.
            _phone.ConsoleCommands["sms"]("+420777000111 Call me back");
            var incoming = Read<ConversationMessageOnlineUpdateDataCommand>().DataObjects.Single();
            Assert.Equal((4L, MessageFolderType.Inbox), (incoming.ConversationIclDataObject.DataObject.Id.Value, incoming.MessageIclDataObject.DataObject.MessageFolderType));

            var gone = new ConversationMessagesUpdateRequestCommand { ConversationId = 99 };
            Send(gone);
            ReadResult<ConversationMessagesUpdateRequestCommandResult>(gone, ConversationMessagesUpdateRequestCommandResult.StatusCodeConversationNotFound);
        }

        [Fact]
        public void SearchesFindContactsGroupsMembersAndConversations()
        {
            var contacts = new SearchContactsRequestCommand { SearchSessionGuid = "s1", SearchString = "602333" };
            Send(contacts);
            var data = Read<SearchContactsRequestDataCommand>();
            Assert.Equal(("s1", true), (data.SearchSessionGuid, data.IsLastInBatch));
            var bob = data.DataObjects.Single().DataObject;
            var number = (ContactPhoneItem)bob.ContactItems.Single();
            Assert.Equal(("Bob Svoboda", "+420602333444", true), (bob.DisplayName, number.NormalizedNumber, number.IsPrimary));
            var result = ReadResult<SearchContactsRequestCommandResult>(contacts);
            Assert.Equal(("s1", 1, false), (result.SearchSessionGuid, result.SearchResultCount, result.HasMoreResults));

            var groups = new SearchContactGroupsRequestCommand { SearchSessionGuid = "s2", SearchString = "FAM" };
            Send(groups);
            var family = Read<SearchContactGroupsRequestDataCommand>().DataObjects.Single().DataObject;
            Assert.Equal(("Family", 2), (family.Title, family.SummaryCount));
            ReadResult<SearchContactGroupsRequestCommandResult>(groups);

            var members = new SearchContactGroupMembersRequestCommand { SearchSessionGuid = "s3", SearchString = "2" };
            Send(members);
            Assert.Equal(new[] { "Bob Svoboda", "Dave Kral" }, Read<SearchContactGroupMembersRequestDataCommand>().DataObjects.Select(m => m.DataObject.ContactData.DisplayName));
            ReadResult<SearchContactGroupMembersRequestCommandResult>(members);

            var search = new SearchConversationsRequestCommand { SearchSessionGuid = "s4", SearchString = "wine" };
            Send(search);
            var found = Read<SearchConversationsRequestDataCommand>().DataObjects.Single().DataObject;
            Assert.Equal((3L, "Count us in, we bring the wine."), (found.AndroidConversationId, found.Snippets.Single().Snippet));
            ReadResult<SearchConversationsRequestCommandResult>(search);
        }

        [Fact]
        public void CallLogComesInPagesOlderThanTheLastId()
        {
            var first = new CallLogUpdateRequestCommand { SearchSessionGuid = "c1", LastCallLogId = -1, RequestedCount = 2 };
            Send(first);
            var data = Read<CallLogUpdateRequestDataCommand>();
            var page = data.DataObjects.Select(c => c.DataObject).ToArray();
            Assert.Equal("c1", data.SearchSessionGuid);
            Assert.Equal(new long[] { 5, 4 }, page.Select(c => c.Id));
            Assert.Equal(("Dave Kral", CallLogType.Missed), (page[0].CachedName, page[0].Type));
            ReadResult<CallLogUpdateRequestCommandResult>(first);

            var next = new CallLogUpdateRequestCommand { SearchSessionGuid = "c1", LastCallLogId = 4, RequestedCount = 2 };
            Send(next);
            Assert.Equal(new long[] { 3, 2 }, Read<CallLogUpdateRequestDataCommand>().DataObjects.Select(c => c.DataObject.Id));
            ReadResult<CallLogUpdateRequestCommandResult>(next);
        }
    }
}
