/*
 * Names a contact search request built on the shared string search command; it is sent rather than
 * executed here and declares Replace behaviour.
 */
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
   public class SearchContactsRequestCommand : StringSearchRequestCommand
   {
      public const string CommandNameString = "search-contacts-request.valrevio.cmd.icl";

      public override int Version => 1;
      public override int VersionMin => 1;
      public override bool IsExecutableOnThisPlatform => false;
      public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.Replace;
      public override string Name => CommandNameString;
   }
}
