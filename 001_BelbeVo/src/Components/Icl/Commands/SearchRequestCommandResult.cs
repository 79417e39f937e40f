/*
 * Shared base for search result commands. It reads the session guid, result count, more-results
 * flag and truncation reason from property values. On processing, it hands all four to the
 * service, typed by TData so the service can tell which kind of search finished. Subclasses only
 * add the result name, so SetPropertyValues has to fill these values before ProcessCommandResult
 * runs.
 */
using System;
using BelbeVo.Components.Data;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl.Data.Contacts;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Service;
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Commands
{
   /// <summary>
   /// TData only selects the service overload and is never instantiated here.
   /// </summary>
   public abstract class SearchRequestCommandResult<TData> : IclCommandResult where TData : class
   {
      private readonly BeldeRixService _beldeRixService;

      protected SearchRequestCommandResult(BeldeRixService beldeRixService)
      {
         _beldeRixService = beldeRixService;
      }

      public override int Version => 1;

      public override int VersionMin => 1;

      public string SearchSessionGuid { get; set; }
      /// <summary>
      /// When the count key is absent it reads as -1, while HasMoreResults falls back to false. The
      /// two string values are read without a fallback.
      /// </summary>
      public int SearchResultCount { get; set; }
      public bool HasMoreResults { get; set; }
      public string SearchTruncationReason { get; set; }

      public override void ProcessCommandResult(CommandExecutionContext commandContext, int commandVersion)
      {
         // The values are passed as read, with no check on the session or the count, so validation
         // is left to the service.
         _beldeRixService.ProcessRemoteSearchServiceResult<TData>(SearchSessionGuid, SearchResultCount, HasMoreResults, SearchTruncationReason);
      }

      public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
      {
         base.SetPropertyValues(propertyValues, propertyValuesVersion);

         SearchSessionGuid = propertyValues.GetPropertyValueAsString("SearchSessionGuid");
         SearchResultCount = propertyValues.GetPropertyValueAsInt("SearchResultCount", -1);
         HasMoreResults = propertyValues.GetPropertyValueAsBool("HasMoreResults", false);
         SearchTruncationReason = propertyValues.GetPropertyValueAsString("SearchTruncationReason");
      }

      public override PropertyValueCollection GetPropertyValues()
      {
         var result = base.GetPropertyValues();

         result.AddPropertyValue("SearchSessionGuid", SearchSessionGuid);
         result.AddPropertyValue("SearchResultCount", SearchResultCount);
         result.AddPropertyValue("HasMoreResults", HasMoreResults);
         // The keys written here mirror those read in SetPropertyValues.
         result.AddPropertyValue("SearchTruncationReason", SearchTruncationReason);

         return result;
      }
   }
}
