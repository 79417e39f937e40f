/*
 * Shared base for commands that deliver search hits to this side. Execute first asks the service
 * whether the command's search session is still active and drops the whole batch if it is not.
 * Otherwise it passes each item's data to the service while the remote device stays connected, and
 * flags the final item as the end of the batch when IsLastInBatch is set. Subclasses only supply
 * the name, the versions and the data types.
 */
using System.Linq;
using BelbeVo.Components.Service;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Commands
{
   public abstract class SearchRequestDataCommand<TIclDataObject, TDataObject> : IclDataCommand<TIclDataObject>
      where TIclDataObject : IclDataObject<TDataObject> where TDataObject : class
   {
      /// <summary>
      /// nameof on a generic type gives the bare class name, so every subclass logs under the same
      /// tag.
      /// </summary>
      private const string Tag = nameof(SearchRequestDataCommand<TIclDataObject, TDataObject>);

      protected readonly BeldeRixService BeldeRixService;

      public string SearchSessionGuid { get; protected set; }

      public bool IsLastInBatch { get; set; }

      protected SearchRequestDataCommand(BeldeRixService beldeRixService)
      {
         BeldeRixService = beldeRixService;
      }

      public override IclCommandResult Execute(IntercomLib.Communication.CommandExecutionContext commandExecutionContext, int commandVersion)
      {
         // A session that is not active makes the command do nothing and return null.
         if (!BeldeRixService.GetIsRemoteSearchSessionActive(SearchSessionGuid))
         {
            LogLib.Log.D(Tag, () => $"Invalid search session guid, aborting command execution.");
            return null;
         }

         // The count is taken before the loop and counts down, so it reaches 1 on the final item.
         var itemCount = DataObjects.Count();
         // The connection is checked before each item, so a disconnect stops delivery part way and
         // the remaining items are never passed on.
         foreach (var dataObject in DataObjects.TakeWhile(_ => BeldeRixService.IsRemoteDeviceConnected))
         {
            // With three items and IsLastInBatch true, the flags are false, false, true. If the
            // loop stops early because of a disconnect, no item is flagged as last.
            BeldeRixService.ProcessRemoteSearchServiceResultData<TDataObject>(SearchSessionGuid, dataObject.DataObject, IsLastInBatch && itemCount == 1);
            itemCount--;
         }

         return null;
      }

      public override bool IsExecutableOnThisPlatform => true;
      /// <summary>
      /// Search data commands declare Replace behaviour, unlike the AlwaysAllowMulti used by the
      /// message and conversation data commands.
      /// </summary>
      public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.Replace;

      public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
      {
         base.SetPropertyValues(propertyValues, propertyValuesVersion);

         SearchSessionGuid = propertyValues.GetPropertyValueAsString("SearchSessionGuid");
         // A missing flag reads as false, so such a batch never marks its final item as the last.
         IsLastInBatch = propertyValues.GetPropertyValueAsBool("IsLastInBatch", false);
      }

      public override PropertyValueCollection GetPropertyValues()
      {
         var result = base.GetPropertyValues();

         result.AddPropertyValue("SearchSessionGuid", SearchSessionGuid);
         result.AddPropertyValue("IsLastInBatch", IsLastInBatch);

         return result;
      }
   }
}
