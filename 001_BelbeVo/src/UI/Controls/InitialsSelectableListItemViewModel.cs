/*
 * Adds initials derived from the recipient's display name to a selectable list item, with flags
 * choosing between showing the initials or a placeholder contact icon.
 */
using System.Runtime.CompilerServices;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Controls
{
    public abstract class InitialsSelectableListItemViewModel<TItem> : SelectableListItemViewModel<TItem>
        where TItem : SelectableListItemViewModel<TItem>
    {
        public string Initials
        {
            // Recomputed on every read, so Recipient must be set first; Recipient raises no change
            // notification, so bindings are not told when it is replaced.
            get { return RecipientsHelpers.GenerateInitialsFromDisplayName(Recipient.DisplayName); }
        }

        public bool InitialsVisible
        {
            get { return !string.IsNullOrEmpty(Initials); }
        }

        public bool ContactDummyIconVisible
        {
            get { return !InitialsVisible; }
        }

        public string InitialsRgb { get; set; }

        public RecipientAddress Recipient { get; set; }
    }
}
