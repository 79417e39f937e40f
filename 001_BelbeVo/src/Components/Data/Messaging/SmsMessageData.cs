/*
 * A plain SMS; Body holds its whole text and is stored unchanged.
 */
namespace BelbeVo.Components.Data.Messaging
{
    public class SmsMessageData : MessageData
    {
        public string Body { get; set; }
        public override MessageType MessageType => MessageType.Sms;
    }
}
