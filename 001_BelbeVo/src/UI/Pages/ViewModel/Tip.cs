/*
 * Immutable tip with a title, text and an optional call-to-action label and callback, all set once
 * in the constructor.
 */
namespace BelbeVo.UI.Pages.ViewModel
{
    public class Tip
    {
        /// <summary>
        /// Both call-to-action arguments default to null when a tip has no action.
        /// </summary>
        public Tip(string title, string text, string cta1Text = null, System.Action cta1Action = null)
        {
            Title = title;
            Text = text;
            Cta1Text = cta1Text;
            Cta1Action = cta1Action;
        }

        public string Title { get; }
        public string Text { get; }

        public string Cta1Text { get; }

        public System.Action Cta1Action { get; }
    }
}
