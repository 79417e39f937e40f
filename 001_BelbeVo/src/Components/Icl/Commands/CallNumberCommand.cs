/*
 * Defines a phone-number call command that this side only builds and serializes for the other end.
 * Calling Execute here throws, and the number travels under the "PhoneNumber" property key.
 */
using System;
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Commands
{
   public class CallNumberCommand : IclCommand
   {
      public const string CommandNameString = "call-number.valrevio.cmd.icl";

      public override int Version => 1;

      public override int VersionMin => 1;

      public override string Name => CommandNameString;

      /// <summary>
      /// Because this is false, Execute is not meant to run on this side, and it throws if it is
      /// called.
      /// </summary>
      public override bool IsExecutableOnThisPlatform => false;

      public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.AlwaysAllowMulti;

      public string PhoneNumber { get; set; }

      public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
      {
         throw new NotExecutableOnThisPlatformException();
      }

      public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
      {
         base.SetPropertyValues(propertyValues, propertyValuesVersion);

         // The base properties are restored first, then the number is read under the same key that
         // GetPropertyValues writes, so the two key strings must stay identical.
         PhoneNumber = propertyValues.GetPropertyValueAsString("PhoneNumber");
      }

      public override PropertyValueCollection GetPropertyValues()
      {
         var result = base.GetPropertyValues();

         result.AddPropertyValue("PhoneNumber", PhoneNumber);

         return result;
      }
   }
}
