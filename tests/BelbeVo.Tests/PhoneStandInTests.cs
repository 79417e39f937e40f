using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using BelbeVo.Components.Data.CallLog;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl.Commands;
using BelbeVo.Components.Icl.Data.CallLog;
using BelbeVo.Components.Icl.Data.Contacts;
using BelbeVo.Components.Icl.Data.Factory;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Icl.Data.Search;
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
    // sends back is read with the client's data object creator, as the client reads it.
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
            factory.RegisterObjectCreator(IclDataObject.ObjectSignatureString, new BeldeRixDataObjectCreator());
            // BeldeRixCommandCreator and BeldeRixCommandResultCreator build with BeldeRixService
            // (issues 7, 10); until then the commands and results around the data are read as
            // PhoneObjects, their properties by the keys the client's classes read.
            factory.RegisterObjectCreator(IclCommand.ObjectSignatureString, new PhoneObjectCreator(IclCommand.ObjectSignatureString));
            factory.RegisterObjectCreator(IclCommandResult.ObjectSignatureString, new PhoneObjectCreator(IclCommandResult.ObjectSignatureString));
            _serializer = new IclObjectXmlSerializer(factory, PropertyValueEncoding.WrapWithCData);
            _phone.Start();
            _client.Connect("127.0.0.1", _phone.Port);
            _stream = new IclStreamReaderWriter(_client.GetStream());
            _stream.WriteLine("ICLDATA-BeldeRix;PVER:1;");
            Assert.Equal("200 OK", _stream.ReadLine());
            Send(new HelloCommand("pc", "PC", 3, 2, 1, new HelloParameters(), true));
            Assert.IsType<HelloCommandResult>(ReadObject());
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

        private IclObject ReadObject() => _serializer.Deserialize(new MemoryStream(_stream.ReadDataBlock())).IclObject;

        private PhoneObject Read(string name)
        {
            var received = ReadObject();
            Assert.Equal(name, received.Name);
            return (PhoneObject)received;
        }

        /// <summary>Reads the data command answering the request (or of that name), and returns its items.</summary>
        private T[] ReadData<T>(IclCommand request, out PhoneObject data, string name = null)
        {
            data = Read(name ?? request.Name.Replace(".valrevio.cmd.icl", "-data.valrevio.data.cmd.icl"));
            return data.Properties.GetPropertyValueAsIclObjectList(data.Name + "-data").GetChildElements().Select(e => e.IclObject).Cast<T>().ToArray();
        }

        private PhoneObject ReadResult(IclCommand request, int statusCode = 0)
        {
            var result = Read("result." + request.Name);
            Assert.Equal(request.Guid, result.Properties.GetPropertyValueAsString("SourceCommandGuid"));
            Assert.Equal(statusCode, result.Properties.GetPropertyValueAsInt("StatusCode", -99));
            return result;
        }

        [Fact]
        public void ConversationsComeNewestFirstAndAPositionGetsTheNewerAndOlderPages()
        {
            var fresh = new ConversationsUpdateRequestCommand { LastConversationId = -1, LastConversationDate = DateTime.MinValue };
            Send(fresh);
            var all = ReadData<ConversationIclDataObject>(fresh, out var data);
            Assert.Equal(0, data.Properties.GetPropertyValueAsInt("Direction", -1));
            Assert.Equal(new long?[] { 3, 1, 2 }, all.Select(c => c.DataObject.Id));
            ReadResult(fresh);
            var alice = all[1].DataObject;
            Assert.Equal("Alice Novak", alice.Addresses.Single().ConversationAddress.DisplayName);
            Assert.Equal(3, alice.MessageCount);
            Assert.Equal("Photo from the trip", alice.LastMessagePreview);

            // The client knows conversation 1 only: 3 is newer, 2 older.
            var paged = new ConversationsUpdateRequestCommand
            {
                LastConversationId = 1, LastConversationDate = alice.Date, KnownConversationCount = 1,
                FirstConversationId = 1, FirstConversationDate = alice.Date
            };
            Send(paged);
            Assert.Equal(3, ReadData<ConversationIclDataObject>(paged, out data).Single().DataObject.Id);
            Assert.Equal(0, data.Properties.GetPropertyValueAsInt("Direction", -1));
            Assert.Equal(2, ReadData<ConversationIclDataObject>(paged, out data).Single().DataObject.Id);
            Assert.Equal(1, data.Properties.GetPropertyValueAsInt("Direction", -1));
            ReadResult(paged);
        }

        [Fact]
        public void NewMessagesComeWithTheMmsPartsAndASentSmsShowsUpInALaterUpdate()
        {
            var request = new ConversationMessagesUpdateRequestCommand { ConversationId = 1, LastSmsId = -1, LastMmsId = -1, RefreshNonce = 7 };
            Send(request);
            var messages = ReadData<MessageIclDataObject>(request, out var data).Select(m => m.DataObject).ToArray();
            Assert.Equal((2, 1), (data.Version, data.Properties.GetPropertyValueAsInt("IsLastInBatch", -1)));
            Assert.Equal(7, data.Properties.GetPropertyValueAsLong("RefreshNonce", -1));
            Assert.Equal("Yes, see you at ten.", ((SmsMessageData)messages[1]).Body);
            var parts = ((MmsMessageData)messages[2]).MmsParts.ToArray();
            Assert.IsType<MmsSmilPartData>(parts[0]);
            Assert.Equal("Photo from the trip", ((MmsTextPartData)parts[1]).Text);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, ((MmsBinaryPartData)parts[2]).Data.Take(4));
            Assert.Equal(3, ReadResult(request).Properties.GetPropertyValueAsLong("TotalMessagesProcessed", -1));

            var sms = new SendSmsCommand { Recipients = new[] { "+420123456789" }, Body = "On my way", MessageId = 42 };
            Send(sms);
            var pushed = ReadData<ConversationMessageIclDataObject>(sms, out var online, "conversation-message-online-update-data.valrevio.data.cmd.icl").Single();
            Assert.Equal(1, pushed.ConversationIclDataObject.DataObject.Id);
            Assert.Equal(42, ReadResult(sms).Properties.GetPropertyValueAsLong("MessageId", -1));

            var later = new ConversationMessagesUpdateRequestCommand { ConversationId = 1, LastSmsId = 2, LastMmsId = 1 };
            Send(later);
            var sent = (SmsMessageData)ReadData<MessageIclDataObject>(later, out _).Single().DataObject;
            Assert.Equal(("On my way", MessageFolderType.Sent, pushed.MessageIclDataObject.DataObject.Id), (sent.Body, sent.MessageFolderType, sent.Id));
            ReadResult(later);

            // A console line delivers an incoming SMS from a new number into a new conversation.
            _phone.ConsoleCommands["sms"]("+420777000111 Call me back");
            var incoming = ReadData<ConversationMessageIclDataObject>(sms, out _, online.Name).Single();
            Assert.Equal((4L, MessageFolderType.Inbox), (incoming.ConversationIclDataObject.DataObject.Id.Value, incoming.MessageIclDataObject.DataObject.MessageFolderType));

            var gone = new ConversationMessagesUpdateRequestCommand { ConversationId = 99 };
            Send(gone);
            ReadResult(gone, 400);
        }

        [Fact]
        public void SearchesFindContactsGroupsMembersAndConversations()
        {
            var contacts = new SearchContactsRequestCommand { SearchSessionGuid = "s1", SearchString = "602333" };
            Send(contacts);
            var bob = ReadData<ContactIclDataObject>(contacts, out var data).Single().DataObject;
            Assert.Equal("s1", data.Properties.GetPropertyValueAsString("SearchSessionGuid"));
            Assert.True(data.Properties.GetPropertyValueAsBool("IsLastInBatch", false));
            Assert.Equal(("Bob Svoboda", "+420602333444", true), (bob.DisplayName, ((ContactPhoneItem)bob.ContactItems.Single()).NormalizedNumber, ((ContactPhoneItem)bob.ContactItems.Single()).IsPrimary));
            var result = ReadResult(contacts);
            Assert.Equal(1, result.Properties.GetPropertyValueAsInt("SearchResultCount", -1));
            Assert.False(result.Properties.GetPropertyValueAsBool("HasMoreResults", true));

            var groups = new SearchContactGroupsRequestCommand { SearchSessionGuid = "s2", SearchString = "FAM" };
            Send(groups);
            var family = ReadData<ContactGroupIclDataObject>(groups, out _).Single().DataObject;
            Assert.Equal(("Family", 2), (family.Title, family.SummaryCount));
            ReadResult(groups);

            var members = new SearchContactGroupMembersRequestCommand { SearchSessionGuid = "s3", SearchString = "2" };
            Send(members);
            Assert.Equal(new[] { "Bob Svoboda", "Dave Kral" }, ReadData<ContactGroupMemberIclDataObject>(members, out _).Select(m => m.DataObject.ContactData.DisplayName));
            ReadResult(members);

            var search = new SearchConversationsRequestCommand { SearchSessionGuid = "s4", SearchString = "wine" };
            Send(search);
            var found = ReadData<RemoteConversationSearchConversationIclDataObject>(search, out _).Single().DataObject;
            Assert.Equal((3L, "Count us in, we bring the wine."), (found.AndroidConversationId, found.Snippets.Single().Snippet));
            ReadResult(search);
        }

        [Fact]
        public void CallLogComesInPagesOlderThanTheLastId()
        {
            var first = new CallLogUpdateRequestCommand { SearchSessionGuid = "c1", LastCallLogId = -1, RequestedCount = 2 };
            Send(first);
            var page = ReadData<CallLogIclDataObject>(first, out var data).Select(c => c.DataObject).ToArray();
            Assert.Equal("c1", data.Properties.GetPropertyValueAsString("SearchSessionGuid"));
            Assert.Equal(new long[] { 5, 4 }, page.Select(c => c.Id));
            Assert.Equal(("Dave Kral", CallLogType.Missed), (page[0].CachedName, page[0].Type));
            ReadResult(first);

            var next = new CallLogUpdateRequestCommand { SearchSessionGuid = "c1", LastCallLogId = 4, RequestedCount = 2 };
            Send(next);
            Assert.Equal(new long[] { 3, 2 }, ReadData<CallLogIclDataObject>(next, out _).Select(c => c.DataObject.Id));
            ReadResult(next);
        }
    }
}
