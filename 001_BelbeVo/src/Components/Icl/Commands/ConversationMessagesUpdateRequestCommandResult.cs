/*
 * Carries the reply to a conversation messages update request: a conversation id, a
 * processed-message count and a conversation data object, all moved through property values. When
 * the reply's status code equals 400, processing tells the service to remove that conversation by
 * its id. Any other status leaves the service untouched. SetPropertyValues has to run before
 * ProcessCommandResult, because ConversationId is only filled in there.
 */
using BelbeVo.Components.Data;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Service;
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Commands;

public class ConversationMessagesUpdateRequestCommandResult : IclCommandResult
{
    // ReSharper disable once IdentifierTypo
    private ConversationIclDataObject _conversationIclDataObject;
    private readonly BeldeRixService _beldeRixService;

    public const string CommandResultNameString = "result.conversation-messages-update-request.valrevio.cmd.icl";
    public const int StatusCodeConversationNotFound = 400;

    public ConversationMessagesUpdateRequestCommandResult(BeldeRixService beldeRixService)
    {
        _beldeRixService = beldeRixService;
    }

    public override int Version => 1;

    public override int VersionMin => 1;

    public override string Name => CommandResultNameString;

    public long ConversationId { get; private set; }

    /// <summary>
    /// The property is nullable, but SetPropertyValues stores -1 rather than null when the key is
    /// absent.
    /// </summary>
    public long? TotalMessagesProcessed { get; private set; }

    public override void ProcessCommandResult(CommandExecutionContext commandContext, int commandVersion)
    {
        // Check if conversation not found (400 Bad Request)
        if (base.StatusCode == StatusCodeConversationNotFound)
        {
            // If the ConversationId key was missing on read, this asks the service to remove
            // conversation id -1.
            _beldeRixService.RemoveConversationByAndroidConversationId(ConversationId);
            return;
        }
    }
    
    public override PropertyValueCollection GetPropertyValues()
    {
        var result = base.GetPropertyValues();
        result.AddPropertyValue("ConversationIclDataObject", _conversationIclDataObject);
        result.AddPropertyValue("TotalMessagesProcessed", TotalMessagesProcessed);
        result.AddPropertyValue("ConversationId", ConversationId);
        
        return result;
    }

    public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
    {
        base.SetPropertyValues(propertyValues, propertyValuesVersion);

        TotalMessagesProcessed = propertyValues.GetPropertyValueAsLong("TotalMessagesProcessed", -1);
        ConversationId = propertyValues.GetPropertyValueAsLong("ConversationId", -1);
        // The object is read as a ConversationIclDataObject under the same key that
        // GetPropertyValues writes.
        _conversationIclDataObject = propertyValues.GetPropertyValueAsIclObject<ConversationIclDataObject>("ConversationIclDataObject");
    }


}
