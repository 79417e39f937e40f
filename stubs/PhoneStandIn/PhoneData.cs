// Phone stand-in: the phone's own data (contacts, groups, conversations with their SMS and MMS,
// the call log), read from the "contacts", "groups", "conversations" and "callLog" keys of the
// data file. The request handlers answer from it and add to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PhoneStandIn
{
    public class PhoneData
    {
        public List<Contact> Contacts { get; set; } = new List<Contact>();
        public List<ContactGroup> Groups { get; set; } = new List<ContactGroup>();
        public List<Conversation> Conversations { get; set; } = new List<Conversation>();
        public List<CallLogEntry> CallLog { get; set; } = new List<CallLogEntry>();

        public static PhoneData Load(JsonNode data)
        {
            return data.Deserialize<PhoneData>(new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new PhoneData();
        }

        /// <summary>The contact with a number that matches, or null.</summary>
        public Contact FindContact(string number)
        {
            return Contacts.FirstOrDefault(c => c.Phones.Any(p => IsSameNumber(p.Number, number)));
        }

        /// <summary>The conversation with exactly these addresses, or null.</summary>
        public Conversation FindConversation(string[] addresses)
        {
            return Conversations.FirstOrDefault(c => c.Addresses.Count == addresses.Length &&
                c.Addresses.All(a => addresses.Any(number => IsSameNumber(a.Address, number))));
        }

        /// <summary>The conversation with exactly these addresses; a new one when none has them.</summary>
        public Conversation GetOrAddConversation(string[] addresses)
        {
            var conversation = FindConversation(addresses);
            if (conversation != null)
            {
                return conversation;
            }
            var nextAddressId = Conversations.SelectMany(c => c.Addresses).Select(a => a.Id).DefaultIfEmpty(0).Max() + 1;
            conversation = new Conversation
            {
                Id = Conversations.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1,
                Addresses = addresses.Select((a, i) => new ConversationAddress { Id = nextAddressId + i, Address = a }).ToList()
            };
            Conversations.Add(conversation);
            return conversation;
        }

        /// <summary>Adds an SMS to the conversation under the next SMS id (SMS and MMS are counted apart).</summary>
        public Message AddSms(Conversation conversation, int folder, bool read, string body)
        {
            var message = new Message
            {
                Id = Conversations.SelectMany(c => c.Messages).Where(m => m.Type == Message.Sms).Select(m => m.Id).DefaultIfEmpty(0).Max() + 1,
                Type = Message.Sms,
                Folder = folder,
                Read = read,
                Date = DateTime.UtcNow,
                Body = body
            };
            conversation.Messages.Add(message);
            return message;
        }

        /// <summary>Same digits, or the same last nine digits (one with a country code, one without).</summary>
        public static bool IsSameNumber(string a, string b)
        {
            var digitsA = new string((a ?? "").Where(char.IsDigit).ToArray());
            var digitsB = new string((b ?? "").Where(char.IsDigit).ToArray());
            return digitsA.Length > 0 && (digitsA == digitsB ||
                (digitsA.Length >= 9 && digitsB.Length >= 9 && digitsA[^9..] == digitsB[^9..]));
        }
    }

    public class Contact
    {
        public long Id { get; set; }
        public string DisplayName { get; set; }
        public List<ContactPhone> Phones { get; set; } = new List<ContactPhone>();
    }

    public class ContactPhone
    {
        public string Number { get; set; }
        public string NormalizedNumber { get; set; }
        /// <summary>The Android phone type (the client's PhoneNumberType): 0 custom (with Label), 1 home, 2 mobile, 3 work...</summary>
        public int Type { get; set; }
        public string Label { get; set; }
        public bool IsPrimary { get; set; }
    }

    public class ContactGroup
    {
        public long Id { get; set; }
        public string AccountType { get; set; }
        public string AccountName { get; set; }
        public string Title { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>Contact ids.</summary>
        public List<long> Members { get; set; } = new List<long>();
    }

    public class Conversation
    {
        public long Id { get; set; }
        public List<ConversationAddress> Addresses { get; set; } = new List<ConversationAddress>();
        public List<Message> Messages { get; set; } = new List<Message>();

        public Message LastMessage => Messages.OrderBy(m => m.Date).LastOrDefault();
        public DateTime Date => LastMessage?.Date ?? DateTime.MinValue;
    }

    public class ConversationAddress
    {
        public long Id { get; set; }
        public string Address { get; set; }
    }

    public class Message
    {
        public const int Sms = 0;
        public const int Mms = 1;

        public long Id { get; set; }
        /// <summary>The client's MessageType: 0 SMS, 1 MMS.</summary>
        public int Type { get; set; }
        /// <summary>The client's MessageFolderType: 1 Inbox, 2 Sent...</summary>
        public int Folder { get; set; }
        public bool Read { get; set; } = true;
        public DateTime Date { get; set; }
        public string Body { get; set; }
        public List<MmsPart> Parts { get; set; } = new List<MmsPart>();

        /// <summary>The SMS body, or the MMS text parts.</summary>
        public string Text => Type == Sms ? Body : string.Join(" ", Parts.Where(p => p.PartType == MmsPart.TextPart).Select(p => p.Text));
    }

    public class MmsPart
    {
        /// <summary>The client's MmsPartType: 0 SMIL, 1 TEXT, 2 BINARY.</summary>
        public const int SmilPart = 0;
        public const int TextPart = 1;
        public const int BinaryPart = 2;

        public long Id { get; set; }
        public int PartType { get; set; }
        public string ContentType { get; set; }
        public string Name { get; set; }
        /// <summary>SMIL and text parts.</summary>
        public string Text { get; set; }
        /// <summary>Binary parts (base64 in the data file).</summary>
        public byte[] Data { get; set; }
    }

    public class CallLogEntry
    {
        public long Id { get; set; }
        public string Number { get; set; }
        public DateTime Date { get; set; }
        /// <summary>Seconds.</summary>
        public long Duration { get; set; }
        /// <summary>The client's CallLogType: 1 incoming, 2 outgoing, 3 missed...</summary>
        public int Type { get; set; }
    }
}
