using System;
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.UI.Controls.Conversations.ViewModel.Design;

/// <summary>
/// Represents a conversation in the conversation list (design).
/// </summary>
public class ConversationListItemDesignModel : ConversationListItemViewModel
{
    /// <summary>
    /// Gets the singleton-like instance.
    /// </summary>
    public static ConversationListItemDesignModel Instance => _instance ??= new ConversationListItemDesignModel();
    private static ConversationListItemDesignModel? _instance;
    /// <summary>
    /// Initializes a new instance of the <see cref="ConversationListItemDesignModel"/> class.
    /// </summary>
    public ConversationListItemDesignModel()
    {
        ContactInitials = "PH";
        ContactInitialsRgb = "FFA100";
        // Two recipients, so the item has more than one address to show.
        Addresses = new RecipientAddress[]
        {
            new RecipientAddress()
            {
                Address = "800123456",
                DisplayName = "John Doe"
            },
            new RecipientAddress()
            {
                Address = "123456789",
                DisplayName = "Jane Doe"
            }
        };
        // Long on purpose, to show how the layout handles an overlong preview.
        LastMessagePreview = "This is the message preview line, this is supposed to be even quite a long one...";
        LastMessageDateTime = DateTime.Now;
        IsUnread = true;
        // Selected, focused and unread are all set, so every highlight state appears at once.
        IsSelected = true;
        IsFocused = true;
    }
}
