/*
 * Describes a request to update one conversation's messages, which is sent to the other end and
 * not executed here. It carries the conversation id, the last SMS and MMS ids, a known-message
 * count and a refresh nonce as property values. SetPropertyValues and GetPropertyValues pair up
 * key by key. Any key that is missing on read comes back as -1.
 */
using System;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Service;
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Commands
{
   public class ConversationMessagesUpdateRequestCommand : IclCommand
   {
      public const string CommandNameString = "conversation-messages-update-request.valrevio.cmd.icl";

      /// <summary>
      /// Version is 2 while VersionMin stays 1, which is the range this command declares.
      /// </summary>
      public override int Version => 2;

      public override int VersionMin => 1;

      public override string Name => CommandNameString;

      public override bool IsExecutableOnThisPlatform => false;

      public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.Replace;

      public long ConversationId { get; set; }

      public long LastSmsId { get; set; }
      public long LastMmsId { get; set; }

      public long KnownMessagesCount { get; set; }

      /// <summary>
      /// This initializer matches the -1 fallback used in SetPropertyValues, so a request built
      /// without a nonce serializes the same value as one read without the key.
      /// </summary>
      public long RefreshNonce { get; set; } = -1; // -1 = legacy sentinel

      public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
      {
         throw new NotExecutableOnThisPlatformException();
      }

      public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
      {
         base.SetPropertyValues(propertyValues, propertyValuesVersion);

         // Every missing key falls back to -1. For example, a payload holding only
         // ConversationId=7 yields LastSmsId=-1, LastMmsId=-1, KnownMessagesCount=-1 and
         // RefreshNonce=-1.
         LastSmsId = propertyValues.GetPropertyValueAsLong("LastSmsId", -1);
         LastMmsId = propertyValues.GetPropertyValueAsLong("LastMmsId", -1);
         ConversationId = propertyValues.GetPropertyValueAsLong("ConversationId", -1);
         KnownMessagesCount = propertyValues.GetPropertyValueAsLong("KnownMessagesCount", -1);
         RefreshNonce = propertyValues.GetPropertyValueAsLong("RefreshNonce", -1);
      }

      public override PropertyValueCollection GetPropertyValues()
      {
         var result = base.GetPropertyValues();

         // These keys mirror the ones read in SetPropertyValues, so renaming only one side would
         // make the reader silently fall back to -1.
         result.AddPropertyValue("LastSmsId", LastSmsId);
         result.AddPropertyValue("LastMmsId", LastMmsId);
         result.AddPropertyValue("ConversationId", ConversationId);
         result.AddPropertyValue("KnownMessagesCount", KnownMessagesCount);
         result.AddPropertyValue("RefreshNonce", RefreshNonce);

         return result;
      }
   }
}
