/*
 * Describes a conversation search request that is sent to the other end and not executed here. It
 * extends the shared string search with switches for SMS, MMS and metadata search and an optional
 * snippet limit. The reading and writing methods pair up key by key.
 */
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
   public class SearchConversationsRequestCommand : StringSearchRequestCommand
   {
      public const string CommandNameString = "search-conversations-request.valrevio.cmd.icl";

      public override string Name => CommandNameString;

      public override int Version => 1;

      public override int VersionMin => 1;

      public override bool IsExecutableOnThisPlatform => false;

      public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.Replace;

      /// <summary>
      /// All three switches start as true, so a newly built request searches every source unless
      /// one is turned off.
      /// </summary>
      public bool IncludeSmsSearch { get; set; } = true;

      public bool IncludeMmsSearch { get; set; } = true;

      public bool IncludeMetadataSearch { get; set; } = true;

      /// <summary>
      /// Maximum snippet count; only sent when set.
      /// </summary>
      public int? MaxSnippetCount { get; set; } = null;

      public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
      {
         base.SetPropertyValues(propertyValues, propertyValuesVersion);
         // Each switch falls back to true when its key is missing, which matches the initializers,
         // so a payload without these keys searches all three sources.
         IncludeSmsSearch = propertyValues.GetPropertyValueAsBool("IncludeSmsSearch", true);
         IncludeMmsSearch = propertyValues.GetPropertyValueAsBool("IncludeMmsSearch", true);
         IncludeMetadataSearch = propertyValues.GetPropertyValueAsBool("IncludeMetadataSearch", true);
         // Unlike the switches, this read passes no fallback value and assigns the reader's result
         // straight to the nullable property.
         MaxSnippetCount = propertyValues.GetPropertyValueAsInt("MaxSnippetCount");
      }

      public override PropertyValueCollection GetPropertyValues()
      {
         var result = base.GetPropertyValues();
         result.AddPropertyValue("IncludeSmsSearch", IncludeSmsSearch);
         result.AddPropertyValue("IncludeMmsSearch", IncludeMmsSearch);
         result.AddPropertyValue("IncludeMetadataSearch", IncludeMetadataSearch);
         // A null limit leaves the key out of the payload entirely instead of writing a
         // placeholder.
         if (MaxSnippetCount.HasValue)
         {
            result.AddPropertyValue("MaxSnippetCount", MaxSnippetCount.Value);
         }

         return result;
      }
   }
}
