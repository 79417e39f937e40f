using System;

namespace BelbeVo.UI.Controls.Conversations.ViewModel.Design;

/// <summary>
/// Represents an item in the conversation messages list (design).
/// </summary>
public class ConversationMessageItemDesignModel : ConversationMessageItemViewModel
{
    /// <summary>
    /// Gets the singleton-like instance.
    /// </summary>
    public static ConversationMessageItemDesignModel Instance => _instance ??= new ConversationMessageItemDesignModel();
    /// <summary>
    /// Created on first access of Instance and reused afterwards, so MessageDateTime keeps the time
    /// of that first access.
    /// </summary>
    private static ConversationMessageItemDesignModel? _instance;
    /// <summary>
    /// Initializes a new instance of the <see cref="ConversationMessageItemDesignModel"/> class.
    /// </summary>
    public ConversationMessageItemDesignModel()
    {
        BadgeText = "PH";
        BadgeBackgroundRgb = "FFA100";
        MessageDateTime = DateTime.Now;
        // Two image parts, then one text part, in display order. The images carry empty byte
        // arrays, so only their content types differ.
        MmsParts = new(new ConversationMessageItemBaseViewModel[]
        {
            new ConversationMessageItemImageViewModel(MessageDirection.Received, false, "image/jpeg", Array.Empty<byte>()),
            new ConversationMessageItemImageViewModel(MessageDirection.Received, false, "image/png", Array.Empty<byte>()),
            new ConversationMessageItemTextViewModel(MessageDirection.Received, false, new BelbeVo.Components.Wpf.Controls.FormattedTextBlock.DefaultFormattedTextBlockParser())
            {
                Text = "Test."
            }
        });
    }
}
