using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.UI.Controls.Conversations.ViewModel.Design;

/// <summary>
/// Sample open conversation for the designer: one recipient and one message.
/// </summary>
public class ConversationMessagesDesignModel : ConversationMessagesViewModel
{
    public ConversationMessagesDesignModel()
    {
        AndroidConversationId = 1;
        Addresses = new[] { new RecipientAddress { Address = "800123456", DisplayName = "John Doe" } };
        ConversationColorRgb = "FFA100";
        Items.Add(new ConversationMessageItemDesignModel());
    }
}
