// Phone stand-in: one client connection. It answers the signature line and the hello, then reads
// one object per data block and passes it to the phone's handler for its name.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using IntercomLib.Communication.IO;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Commands.Icl;
using IntercomLib.Objects.Serialization;
using IclConstants = IntercomLib.IntercomlibConstants;
using ProtocolConstants = IntercomLib.Communication.IntercomlibConstants;

namespace PhoneStandIn
{
    public class PhoneSession
    {
        private readonly Phone _phone;
        private readonly TcpClient _client;
        private IclStreamReaderWriter _stream;
        private readonly object _sendLock = new object();

        internal PhoneSession(Phone phone, TcpClient client)
        {
            _phone = phone;
            _client = client;
        }

        public Phone Phone => _phone;
        /// <summary>The client's hello, once it has come.</summary>
        public HelloCommand Hello { get; private set; }
        /// <summary>True once the hello is answered: from then on objects may be sent.</summary>
        public bool IsReady { get; private set; }

        public void Send(IclObject iclObject)
        {
            using (var data = new MemoryStream())
            {
                _phone.Serializer.Serialize(iclObject, data);
                _stream.WriteDataBlock(data.ToArray(), true);
            }
            Phone.Log("Sent " + iclObject.Name);
        }

        /// <summary>
        /// Sends the object once the hello is answered (waiting for that answer if it is being
        /// sent); false when the session is not ready.
        /// </summary>
        public bool TrySend(IclObject iclObject)
        {
            lock (_sendLock)
            {
                if (IsReady)
                {
                    Send(iclObject);
                }
                return IsReady;
            }
        }

        public void Close()
        {
            _client.Close();
        }

        internal void Run()
        {
            try
            {
                var networkStream = _client.GetStream();
                if (!AnswerSignature(networkStream))
                {
                    return;
                }
                _stream = new IclStreamReaderWriter(networkStream);
                Hello = Read()?.IclObject as HelloCommand;
                if (Hello == null)
                {
                    Phone.Log("No hello came; closing.");
                    return;
                }
                Phone.Log($"Hello from {Hello.DeviceName} ({Hello.DeviceGuid}), pair request: {Hello.IsPairRequest}");
                lock (_sendLock)
                {
                    Send(CreateHelloResult(_phone.Options.RefuseHelloStatus));
                    IsReady = _phone.Options.RefuseHelloStatus == 0;
                }
                if (!IsReady)
                {
                    return;
                }
                while (true)
                {
                    var received = Read();
                    if (received == null)
                    {
                        Phone.Log("Received object rejected.");
                        continue;
                    }
                    Dispatch(received.IclObject);
                }
            }
            catch (Exception e)
            {
                Phone.Log("Session ended: " + e.Message);
            }
            finally
            {
                _client.Close();
                _phone.Remove(this);
            }
        }

        /// <summary>
        /// Reads "ICLDATA-app;PVER:n;" and answers 200, or 500 (not ICL), 505 (no protocol
        /// version) or 501 (another version) followed by the closing line.
        /// </summary>
        private bool AnswerSignature(Stream networkStream)
        {
            var handshake = new IclStreamReaderWriter(new BoundedStream(networkStream, 4096, false));
            var signature = handshake.ReadLine() ?? "";
            var version = Regex.Match(signature, "^ICLDATA-[^;]*;PVER:([^;]*);");
            int code;
            string text;
            if (!signature.StartsWith("ICLDATA-"))
            {
                code = IclConstants.StatusCodeUnknownSignature;
                text = IclConstants.StatusCodeUnknownSignatureText;
            }
            else if (!version.Success || !int.TryParse(version.Groups[1].Value, out var protocolVersion))
            {
                code = IclConstants.StatusCodeSyntaxError;
                text = IclConstants.StatusCodeSyntaxErrorText;
            }
            else if (protocolVersion != ProtocolConstants.IclProtocolVersion)
            {
                code = IclConstants.StatusCodeBadProtocolVersion;
                text = IclConstants.StatusCodeBadProtocolVersionText;
            }
            else
            {
                code = IclConstants.StatusCodeReady;
                text = IclConstants.StatusCodeReadyText;
            }
            Phone.Log($"Signature '{signature}': {code} {text}");
            handshake.WriteLine(code + " " + text);
            if (code == IclConstants.StatusCodeReady)
            {
                return true;
            }
            handshake.WriteLine(IclConstants.StatusCodeClosingConnection);
            return false;
        }

        private PhoneObject CreateHelloResult(int statusCode)
        {
            var result = PhoneObject.Result(HelloCommandResult.CommandResultNameString, Hello.Guid, statusCode,
                statusCode == 0 ? "" : "Refused by the phone stand-in.");
            result.Properties.AddPropertyValue("DeviceGuid", _phone.DeviceGuid);
            result.Properties.AddPropertyValue("DeviceName", _phone.DeviceName);
            result.Properties.AddPropertyValue("AppMajorVersion", _phone.AppMajorVersion);
            result.Properties.AddPropertyValue("AppMinorVersion", _phone.AppMinorVersion);
            result.Properties.AddPropertyValue("ProtocolVersion", ProtocolConstants.IclProtocolVersion);
            return result;
        }

        /// <summary>
        /// Reads the next object; empty blocks are the client's keep-alives.
        /// </summary>
        private DeserializedIclObject Read()
        {
            while (true)
            {
                var block = _stream.ReadDataBlock();
                if (block.Length > 0)
                {
                    return _phone.Serializer.Deserialize(new MemoryStream(block));
                }
            }
        }

        private void Dispatch(IclObject received)
        {
            Phone.Log("Received " + received.ObjectSignature + " " + received.Name);
            var guid = (received as PhoneObject)?.Guid ?? (received as IclCommandObject)?.Guid;
            if (_phone.Handlers.TryGetValue(received.Name, out var handler))
            {
                try
                {
                    handler(this, received);
                }
                catch (Exception e)
                {
                    Phone.Log("Handler for " + received.Name + " failed: " + e.Message);
                    if (received.ObjectSignature == IclCommand.ObjectSignatureString)
                    {
                        Send(new IclCommandSimpleResult(guid, IclCommandResult.StatusCodeFailed, e.Message));
                    }
                }
            }
            else if (received.ObjectSignature == IclCommand.ObjectSignatureString)
            {
                Send(new IclCommandSimpleResult(guid, IclCommandResult.StatusCodeUnknownObject, "Unknown object: " + received.Name));
            }
        }
    }
}
