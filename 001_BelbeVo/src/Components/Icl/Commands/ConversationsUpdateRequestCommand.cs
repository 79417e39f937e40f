/*
 * Conversation update request that carries the last and first conversation ids and dates plus a
 * known conversation count. Executing it here throws. Its values go out through GetPropertyValues
 * and come back through SetPropertyValues. Its duplicate handling is chosen from
 * LastConversationId.
 */
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using System;

namespace BelbeVo.Components.Icl.Commands
{
    public class ConversationsUpdateRequestCommand : IclCommand
    {
        public const string CommandNameString = "conversations-update-request.valrevio.cmd.icl";

        public override int Version
        {
            get { return 1; }
        }

        public override int VersionMin
        {
            get { return 1; }
        }

        public override string Name
        {
            get { return CommandNameString; }
        }

        public override bool IsExecutableOnThisPlatform
        {
            get { return false; }
        }

        public override MultiInstanceBehaviour MultiInstanceBehaviour
        {
            get
            {
                // -1 means no last conversation was given, so all duplicates are zapped. Any other
                // id allows zapping at most one duplicate, including the 0 of a new instance whose
                // id was never set.
                if (LastConversationId != -1)
                {
                    return MultiInstanceBehaviour.ZapAtMostOneDuplicate;
                }

                return MultiInstanceBehaviour.ZapAllDuplicates;
            }
        }

        public long LastConversationId { get; set; }

        public DateTime LastConversationDate { get; set; }

        public long KnownConversationCount { get; set; }

        /// <summary>
        /// The first id and date start at their -1 and MinValue sentinels. The last id starts at 0
        /// until it is set.
        /// </summary>
        public long FirstConversationId { get; set; } = -1;

        public DateTime FirstConversationDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Executing this command on this platform always throws.
        /// </summary>
        public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
            throw new NotExecutableOnThisPlatformException();
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            base.SetPropertyValues(propertyValues, propertyValuesVersion);

            // Each missing value falls back to a sentinel: -1 for the ids and the count,
            // DateTime.MinValue for the dates.
            LastConversationId = propertyValues.GetPropertyValueAsLong("LastConversationId", -1);

            LastConversationDate = propertyValues.GetPropertyValueAsDateTime("LastConversationDate", DateTime.MinValue);

            KnownConversationCount = propertyValues.GetPropertyValueAsLong("KnownConversationCount", -1);

            FirstConversationId = propertyValues.GetPropertyValueAsLong("FirstConversationId", -1);

            FirstConversationDate = propertyValues.GetPropertyValueAsDateTime("FirstConversationDate", DateTime.MinValue);
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValueCollection = base.GetPropertyValues();

            propertyValueCollection.AddPropertyValue("LastConversationId", LastConversationId);
            propertyValueCollection.AddPropertyValue("LastConversationDate", LastConversationDate);
            propertyValueCollection.AddPropertyValue("KnownConversationCount", KnownConversationCount);

            // The first id and date are written only when they differ from their sentinels. The
            // reader restores the same sentinels when the keys are absent, so a round trip keeps
            // -1 and MinValue.
            if (FirstConversationId != -1)
            {
                propertyValueCollection.AddPropertyValue("FirstConversationId", FirstConversationId);
            }

            if (FirstConversationDate != DateTime.MinValue)
            {
                propertyValueCollection.AddPropertyValue("FirstConversationDate", FirstConversationDate);
            }

            return propertyValueCollection;
        }
    }
}
