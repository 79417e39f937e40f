/*
 * Applies a set of changed conversation messages through BeldeRixService. For each item it first
 * acts on the conversation's state, adding or updating it, then on the message's state, adding,
 * updating or removing the message. Removed conversations need no action. Unknown or unrecognised
 * states throw, which ends the loop with the earlier items already applied. Execute returns no
 * result object.
 */
using BelbeVo.Components.Data;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Service;
using BelbeVo.UI.Controls.Conversations;
using IntercomLib.Communication;
using IntercomLib.Objects.Commands;
using LogLib;
using System;
using System.Linq;

namespace BelbeVo.Components.Icl.Commands
{
    public class ConversationMessageOnlineUpdateDataCommand : IclDataCommand<ConversationMessageIclDataObject>
    {
        /// <summary>
        /// Wire name that the command creator switches on to build this command.
        /// </summary>
        public const string CommandNameString = "conversation-message-online-update-data.valrevio.data.cmd.icl";

        private const string Tag = "ConvMsgOnlineUpdDC";

        private readonly BeldeRixService _beldeRixService;

        public ConversationMessageOnlineUpdateDataCommand(BeldeRixService beldeRixService)
        {
            _beldeRixService = beldeRixService;
        }

        public override int Version => 1;

        public override int VersionMin => 1;

        public override string Name => CommandNameString;

        public override bool IsExecutableOnThisPlatform => true;

        public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.ZapMatchingProperties;

        public override IclCommandResult Execute(CommandExecutionContext commandContext, int commandVersion)
        {
            // The text is built inside a lambda, so counting and listing the ids run only if Log.D
            // invokes it. Conversations without an id are listed as -1.
            Log.D(Tag, () => string.Format("Conversation message online update: {0} message(s)", DataObjects.Count()) + ", convAIds=[" + string.Join(",", DataObjects.Select(x => x.ConversationIclDataObject.DataObject.Id.GetValueOrDefault(-1))) + "]");

            foreach (var conversationMessageIclDataObject in DataObjects)
            {
                // For each item the conversation's state is handled before the message's, so an
                // added conversation reaches the service before its message does.
                switch (conversationMessageIclDataObject.ConversationIclDataObject.DataObjectState)
                {
                    case DataObjectState.Added:
                    case DataObjectState.Updated:

                        _beldeRixService.AddOrUpdateConversation(conversationMessageIclDataObject.ConversationIclDataObject.DataObject, DataObjectSyncStyle.RandomSync);

                        break;

                    // A removed conversation needs no action here; the message switch below still
                    // runs for the same item.
                    case DataObjectState.Removed:

                        break;

                    case DataObjectState.Unknown:

                        throw new CommandExecutionException(string.Format("Unknown {0} data object state. ConversationData.Id: {1}", nameof(conversationMessageIclDataObject.ConversationIclDataObject), conversationMessageIclDataObject.ConversationIclDataObject.DataObject.Id));

                    // Any enum value not listed above ends execution with
                    // ArgumentOutOfRangeException.
                    default:

                        throw new ArgumentOutOfRangeException();
                }

                switch (conversationMessageIclDataObject.MessageIclDataObject.DataObjectState)
                {
                    case DataObjectState.Added:
                    case DataObjectState.Updated:

                        // Every added or updated message uses the LastMessage position and
                        // RandomSync style, along with the shared default batch metadata instead
                        // of per-batch values.
                        _beldeRixService.AddOrUpdateConversationMessage(conversationMessageIclDataObject.MessageIclDataObject.DataObject, conversationMessageIclDataObject.ConversationIclDataObject.DataObject, DataObjectSyncStyle.RandomSync, DataObjectRelativePosition.LastMessage, ConversationMessagesBatchMetadata.Default);

                        break;

                    case DataObjectState.Removed:

                        // Removal needs both the Android message id and its conversation id. If
                        // either is null, the removal is skipped without error.
                        if (conversationMessageIclDataObject.MessageIclDataObject.DataObject.Id != null)
                        {
                            if (conversationMessageIclDataObject.MessageIclDataObject.DataObject.ConversationId != null)
                            {
                                var convId = conversationMessageIclDataObject.MessageIclDataObject.DataObject.ConversationId.Value;
                                var messageId = conversationMessageIclDataObject.MessageIclDataObject.DataObject.Id.Value;

                                _beldeRixService.RemoveConversationMessageByAndroidMessageId(convId, messageId, DataObjectSyncStyle.RandomSync);
                            }
                        }

                        break;

                    case DataObjectState.Unknown:

                        throw new CommandExecutionException(string.Format("Unknown {0} data object state. ConversationData.Id: {1}", nameof(conversationMessageIclDataObject.ConversationIclDataObject), conversationMessageIclDataObject.MessageIclDataObject.DataObject.Id));

                    default:

                        throw new ArgumentOutOfRangeException();
                }
            }

            // Returning null means this command produces no command result.
            return null;
        }
    }
}
