/*
 * Applies an incoming batch of messages on this side and may ask the other end for the next batch
 * of each conversation. Execute first decides whether the batch is stale by comparing its refresh
 * nonce with the service's current nonce for each conversation in the batch. A batch that is not
 * stale goes to the service as an incremental update. Independently of that, when the command
 * version is above 1, the batch is not a burst sync and it is not marked last, the service is
 * asked for another update per conversation. SetPropertyValues supplies BurstSync, IsLastInBatch
 * and RefreshNonce before Execute runs.
 */
using System.Linq;
using BelbeVo.Components.Data;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Service;
using BelbeVo.UI.Controls.Conversations;
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Commands
{
   public class ConversationMessagesUpdateRequestDataCommand : IclDataCommand<MessageIclDataObject>
   {
      public const string CommandNameString = "conversation-messages-update-request-data.valrevio.data.cmd.icl";

      private const string Tag = "ConvMsgsUpdReqDC";
      private readonly BeldeRixService _beldeRixService;

      public override int Version => 1;

      public override int VersionMin => 1;

      public override string Name => CommandNameString;

      public override bool IsExecutableOnThisPlatform => true;

      public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.AlwaysAllowMulti;

      /// <summary>
      /// The value is stored as an int: 1 means the sender marked this batch as last, and -1 means
      /// the key was absent. Only the value 1 stops follow-up requests.
      /// </summary>
      public int IsLastInBatch { get; private set; } = -1;

      /// <summary>
      /// When true, skip the follow-up loop (which sends another batch request for the conversation).
      /// </summary>
      private bool BurstSync { get; set; }

      /// <summary>
      /// -1 when the nonce property is absent; -1 bypasses all stale-detection checks.
      /// </summary>
      private long RefreshNonce { get; set; } = -1;

      public ConversationMessagesUpdateRequestDataCommand(BeldeRixService beldeRixService)
      {
         _beldeRixService = beldeRixService;
      }

      public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
      {
         LogLib.Log.D(Tag, () => $"Conversation messages update: batchItems={DataObjects.Count()}, burstSync={BurstSync}, isLastInBatch={IsLastInBatch}, refreshNonce={RefreshNonce}, commandVersion={commandVersion}");

         // A batch is stale when its nonce is not -1 and any conversation in it has a different
         // current nonce. A null current nonce also compares unequal. For example, with nonce 5
         // and conversations 3 (current 5) and 4 (current 6), the whole batch is dropped,
         // including the messages of conversation 3.
         var isStale = RefreshNonce != -1 && DataObjects
            .Where(x => x.DataObject.ConversationId.HasValue)
            .Select(x => x.DataObject.ConversationId!.Value)
            .Distinct()
            .Any(convId => _beldeRixService.GetCurrentRefreshNonce(convId) != RefreshNonce);

         if (!isStale)
         {
            // isBatchEnd is always false here, and the position is passed positionally as
            // LastMessage.
            var conversationMessagesBatchMetadata = new ConversationMessagesBatchMetadata(
               isLastInBatch: IsLastInBatch,
               isBatchEnd: false,
               refreshNonce: RefreshNonce,
               syncStyle: DataObjectSyncStyle.IncrementalSync,
               DataObjectRelativePosition.LastMessage);
            _beldeRixService.AddOrUpdateConversationMessages(DataObjects, conversationMessagesBatchMetadata);
         }
         else
         {
            LogLib.Log.D(Tag, () => $"Conversation messages update: stale nonce, discarding batch (nonce={RefreshNonce})");
         }

         // Request the next batch for each conversation unless this batch was the last one
         // or belongs to a burst sync
         if (commandVersion > 1 && !BurstSync && IsLastInBatch != 1)
         {
            // The HashSet yields one request per conversation even when the batch holds many of
            // its messages. Messages without a conversation id are left out.
            foreach (var convId in DataObjects
               .Where(x => x.DataObject.ConversationId.HasValue)
               .Select(x => x.DataObject.ConversationId!.Value)
               .ToHashSet())
            {
               // The nonce is read again for each conversation. A null result sends the
               // conversation to the skip branch unless the batch nonce is -1.
               var currentNonce = _beldeRixService.GetCurrentRefreshNonce(convId);
               if (RefreshNonce == -1)
               {
                  // Legacy batch (nonce=-1): always schedule follow-up
                  LogLib.Log.D(Tag, () => $"Conversation messages update: legacy batch (nonce=-1), scheduling follow-up, conversationId={convId}");
                  _beldeRixService.RequestConversationMessagesUpdate(androidConversationId: convId);
               }
               else if (currentNonce != null && RefreshNonce == currentNonce.Value)
               {
                  // Nonce matches current pending refresh — proceed with follow-up
                  LogLib.Log.D(Tag, () => $"Conversation messages update: follow-up match, scheduling next, conversationId={convId}, nonce={RefreshNonce}");
                  _beldeRixService.RequestConversationMessagesUpdate(androidConversationId: convId);
               }
               else
               {
                  // nonce mismatch (new refresh started) or no pending refresh — skip follow-up
                  LogLib.Log.D(Tag, () => $"Conversation messages update: stale batch (batchNonce={RefreshNonce}, currentNonce={currentNonce}), skipping follow-up, conversationId={convId}");
               }
            }
         }
         else if (commandVersion > 1 && !BurstSync)
         {
            // isLastInBatch == 1 - stop, no follow-up needed
            LogLib.Log.D(Tag, () => $"Conversation messages update: last batch in sequence (isLastInBatch=1, nonce={RefreshNonce}), no follow-up");
         }

         // Every path returns null, so the whole effect of this command is the service calls
         // above.
         return null;
      }

      public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
      {
         base.SetPropertyValues(propertyValues, propertyValuesVersion);

         // Absent keys give BurstSync false, IsLastInBatch -1 and RefreshNonce -1, so a minimal
         // payload acts as a legacy, non-burst batch that is not the last.
         BurstSync = propertyValues.GetPropertyValueAsBool("BurstSync", false);
         IsLastInBatch = propertyValues.GetPropertyValueAsInt("IsLastInBatch", -1);
         RefreshNonce = propertyValues.GetPropertyValueAsLong("RefreshNonce", -1); // -1 when absent
      }

      public override PropertyValueCollection GetPropertyValues()
      {
         var result = base.GetPropertyValues();

         // These keys must match the ones read in SetPropertyValues.
         result.AddPropertyValue("BurstSync", BurstSync);
         result.AddPropertyValue("IsLastInBatch", IsLastInBatch);
         result.AddPropertyValue("RefreshNonce", RefreshNonce);

         return result;
      }
   }
}
