/*
 * Applies a batch of conversation list changes to the service on this side. Each item's state
 * decides the action: added or updated items are stored as incremental updates tagged with the
 * batch's Direction, and removed items are deleted by id. Direction arrives as an int property and
 * is checked against the enum before use.
 */
using System;
using System.Linq;
using BelbeVo.Components.Data;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Service;
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
   public class ConversationsUpdateRequestDataCommand : IclDataCommand<ConversationIclDataObject>
   {
      private readonly BeldeRixService _beldeRixService;
      private const string Tag = "ConvListUpdDC";

      public const string
         CommandNameString =
            "conversations-update-request-data.valrevio.data.cmd.icl";

      public ConversationsUpdateRequestDataCommand(BeldeRixService beldeRixService)
      {
         _beldeRixService = beldeRixService;
      }

      public override int Version => 1;

      public override int VersionMin => 1;

      public override string Name =>
         CommandNameString;

      public override bool IsExecutableOnThisPlatform => true;

      public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.AlwaysAllowMulti;

      /// <summary>
      /// Direction is filled by SetPropertyValues and passed unchanged with every added or updated
      /// conversation in the batch.
      /// </summary>
      public ConversationsUpdateDirection Direction { get; set; }

      public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
      {
         LogLib.Log.D(Tag, () => $"Conversation list update: {DataObjects.Count()} conversation(s), direction={Direction}" +
                                 $", firstAId={DataObjects.FirstOrDefault()?.DataObject.Id}, lastAId={DataObjects.LastOrDefault()?.DataObject.Id}" +
                                 $", firstDate={DataObjects.FirstOrDefault()?.DataObject.Date:O}, lastDate={DataObjects.LastOrDefault()?.DataObject.Date:O}");

         // Items are applied in order, so when an Unknown or undefined state throws, the items
         // before it have already reached the service.
         foreach (var conversationIclDataObject in DataObjects)
         {
            switch (conversationIclDataObject.DataObjectState)
            {
               case DataObjectState.Added:
               case DataObjectState.Updated:
                  _beldeRixService.AddOrUpdateConversation(conversationIclDataObject.DataObject,
                     DataObjectSyncStyle.IncrementalSync, Direction);
                  break;
               case DataObjectState.Removed:
                  // A removed item without an id is skipped silently rather than treated as an
                  // error.
                  if (conversationIclDataObject.DataObject.Id != null)
                  {
                     _beldeRixService.RemoveConversationByAndroidConversationId(conversationIclDataObject.DataObject.Id.Value);
                  }

                  break;
               // An Unknown state fails the command, and the message includes the conversation id
               // to help trace the item.
               case DataObjectState.Unknown:
                  throw new CommandExecutionException($"Unknown {nameof(ConversationIclDataObject)} data object state. ConversationData id: {conversationIclDataObject.DataObject.Id}.");
               default:
                  throw new ArgumentOutOfRangeException();
            }
         }

         return null;
      }

      public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
      {
         base.SetPropertyValues(propertyValues, propertyValuesVersion);

         var directionInt = propertyValues.GetPropertyValueAsInt("Direction", 0);
         // Undefined numbers map to Reset. For example, 99 becomes Reset, and a missing key gives
         // 0, which is kept only if 0 is a defined member.
         Direction = Enum.IsDefined(typeof(ConversationsUpdateDirection), directionInt) ? (ConversationsUpdateDirection)directionInt : ConversationsUpdateDirection.Reset;
      }

      public override PropertyValueCollection GetPropertyValues()
      {
         var result = base.GetPropertyValues();

         // The value is written as an int so that SetPropertyValues can read it back with
         // GetPropertyValueAsInt.
         result.AddPropertyValue("Direction", (int)Direction);

         return result;
      }
   }
}
