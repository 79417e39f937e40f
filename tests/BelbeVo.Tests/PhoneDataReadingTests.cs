using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using BelbeVo.Components.Data.CallLog;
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
    // The client's creators and data objects read what the phone sends (groups, group members,
    // conversation search, call log, a send's answer and what the phone pushes); the phone stand-in with its shipped data answers over loopback.
    [Collection("Log")]
    public class PhoneDataReadingTests : IDisposable
    {
        /// <summary>
        /// The phone loads phone-data.json from beside the test assembly; the titles, counts, ids
        /// and texts asserted below all come from that file.
        /// </summary>
        private readonly Phone _phone = new Phone(new PhoneOptions { DataFile = Path.Combine(AppContext.BaseDirectory, "phone-data.json") });
        /// <summary>
        /// With a 10000 ms receive timeout, a read that gets nothing for ten seconds fails with an
        /// exception instead of blocking the test run.
        /// </summary>
        private readonly TcpClient _client = new TcpClient { ReceiveTimeout = 10000 };
        private readonly IclStreamReaderWriter _stream;
        private readonly IclObjectXmlSerializer _serializer;

        public PhoneDataReadingTests()
        {
            // Creators are registered per object signature, and the IsType checks in the tests
            // rely on these creators building the client's own classes.
            var factory = new IclObjectFactory();
            factory.RegisterObjectCreator(IclCommand.ObjectSignatureString, new BeldeRixCommandCreator(null));
            factory.RegisterObjectCreator(IclCommandResult.ObjectSignatureString, new BeldeRixCommandResultCreator(null));
            factory.RegisterObjectCreator(IclDataObject.ObjectSignatureString, new BeldeRixDataObjectCreator());
            _serializer = new IclObjectXmlSerializer(factory, PropertyValueEncoding.WrapWithCData);
            // The phone must be started first because Connect uses the port it chose.
            _phone.Start();
            _client.Connect("127.0.0.1", _phone.Port);
            _stream = new IclStreamReaderWriter(_client.GetStream());
            // The header goes out as a plain line, not a data block, and its plain "200 OK" reply
            // must be read before any data block is exchanged.
            _stream.WriteLine("ICLDATA-BeldeRix;PVER:1;");
            Assert.Equal("200 OK", _stream.ReadLine());
            Send(new HelloCommand("pc", "PC", 3, 2, 1, new HelloParameters(), true));
            Assert.IsType<HelloCommandResult>(Read());
        }

        public void Dispose()
        {
            // The connection is closed before the phone is disposed.
            _client.Close();
            _phone.Dispose();
        }

        private void Send(IclObject iclObject)
        {
            using (var data = new MemoryStream())
            {
                // Serializing into a memory buffer first lets the whole object go out as a single
                // data block.
                _serializer.Serialize(iclObject, data);
                _stream.WriteDataBlock(data.ToArray(), true);
            }
        }

        /// <summary>The next object, as the client's creators build it.</summary>
        private IclObject Read() => _serializer.Deserialize(new MemoryStream(_stream.ReadDataBlock())).IclObject;

        /// <summary>The request's data command; its result, which follows, is read past.</summary>
        private T Ask<T>(IclCommand request) where T : IclObject
        {
            Send(request);
            // IsType requires exactly T, and the data command must arrive before the result or the
            // test fails here.
            var data = Assert.IsType<T>(Read());
            // IsAssignableFrom accepts any result subtype, so only the kind is checked; reading
            // the result keeps the stream aligned for the next Ask.
            Assert.IsAssignableFrom<IclCommandResult>(Read());
            return data;
        }

        [Fact]
        public void GroupsMembersConversationSearchAndCallLogReadIntoTheClientsData()
        {
            // Single() fails the test unless exactly one group matches the search.
            var family = Ask<SearchContactGroupsRequestDataCommand>(new SearchContactGroupsRequestCommand { SearchSessionGuid = "s1", SearchString = "FAM" }).DataObjects.Single().DataObject;
            Assert.Equal(("Family", 2), (family.Title, family.SummaryCount));

            var members = Ask<SearchContactGroupMembersRequestDataCommand>(new SearchContactGroupMembersRequestCommand { SearchSessionGuid = "s2", SearchString = "2" });
            // The display names are compared in order, so the order in which the phone returns the
            // members is part of the expectation.
            Assert.Equal(new[] { "Bob Svoboda", "Dave Kral" }, members.DataObjects.Select(m => m.DataObject.ContactData.DisplayName));

            var found = Ask<SearchConversationsRequestDataCommand>(new SearchConversationsRequestCommand { SearchSessionGuid = "s3", SearchString = "wine" }).DataObjects.Single().DataObject;
            // The snippet is expected to be the whole matching message text.
            Assert.Equal((3L, "Count us in, we bring the wine."), (found.AndroidConversationId, found.Snippets.Single().Snippet));

            // LastCallLogId -1 with RequestedCount 1 asks for one entry, and the entry expected
            // back is the missed call with id 5.
            var call = Ask<CallLogUpdateRequestDataCommand>(new CallLogUpdateRequestCommand { SearchSessionGuid = "c1", LastCallLogId = -1, RequestedCount = 1 }).DataObjects.Single().DataObject;
            Assert.Equal((5L, "+420604777888", "Dave Kral", CallLogType.Missed), (call.Id, call.Number, call.CachedName, call.Type));
        }

        [Fact]
        public void SentMessageAndPushedSmsAndMissedCallReadIntoTheClientsData()
        {
            Send(new SendSmsCommand { MessageId = 42, Recipients = new[] { "+420602333444" }, Body = "On my way" });
            // A send is answered with two objects, the result and an online update, and OfType
            // picks each one by type, so their order does not matter.
            var answer = new[] { Read(), Read() };
            Assert.Equal(42L, answer.OfType<SendSmsCommandResult>().Single().MessageId);
            var sent = answer.OfType<ConversationMessageOnlineUpdateDataCommand>().Single().DataObjects.Single();
            var sentSms = Assert.IsType<SmsMessageData>(sent.MessageIclDataObject.DataObject);
            // The message's ConversationId and the conversation's Id must both be 2, which ties
            // the sent message to its conversation.
            Assert.Equal(("On my way", 2L, 2L, MessageFolderType.Sent), (sentSms.Body, sentSms.ConversationId, sent.ConversationIclDataObject.DataObject.Id, sentSms.MessageFolderType));

            // The two console lines make the phone push one incoming SMS and one call; two objects
            // are read and one of each kind is expected.
            _phone.RunConsole(new StringReader("sms +420123456789 Dinner at eight?\ncall +420603555666\n"));
            var pushed = new[] { Read(), Read() };
            var received = pushed.OfType<ConversationMessageOnlineUpdateDataCommand>().Single().DataObjects.Single();
            // The cast throws if the pushed message is not SMS data, which fails the test.
            Assert.Equal(("Dinner at eight?", MessageFolderType.Inbox), (((SmsMessageData)received.MessageIclDataObject.DataObject).Body, received.MessageIclDataObject.DataObject.MessageFolderType));
            Assert.Equal("+420123456789", received.ConversationIclDataObject.DataObject.Addresses.Single().ConversationAddress.Address);
            // A call pushed from the console arrives as a missed call.
            var call = pushed.OfType<CallLogOnlineUpdateDataCommand>().Single().DataObjects.Single().DataObject;
            Assert.Equal(("+420603555666", CallLogType.Missed), (call.Number, call.Type));
        }
    }
}
