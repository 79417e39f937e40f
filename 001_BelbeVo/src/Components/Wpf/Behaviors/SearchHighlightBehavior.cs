/*
 * Draws a search highlight over a TextBox using two attached properties. The adorner is shown only
 * while HighlightTerm holds non-whitespace text and IsActiveMatch is true. Each property change
 * hooks the text box's events once and then runs ApplyHighlightState, which creates, updates or
 * removes a SearchHighlightAdorner kept in a private attached property. Loaded re-applies the
 * state, Unloaded removes the adorner, and size or text changes only force a repaint.
 */
using BelbeVo.Components.Wpf.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace BelbeVo.Components.Wpf.Behaviors
{
    public static class SearchHighlightBehavior
    {
        /// <summary>
        /// Setting this to null or whitespace removes any adorner on the text box.
        /// </summary>
        public static readonly DependencyProperty HighlightTermProperty =
            DependencyProperty.RegisterAttached(
                "HighlightTerm",
                typeof(string),
                typeof(SearchHighlightBehavior),
                new PropertyMetadata(null, OnHighlightTermChanged));

        /// <summary>
        /// While this is false, no adorner is shown even when a term is set.
        /// </summary>
        public static readonly DependencyProperty IsActiveMatchProperty =
            DependencyProperty.RegisterAttached(
                "IsActiveMatch",
                typeof(bool),
                typeof(SearchHighlightBehavior),
                new PropertyMetadata(false, OnIsActiveMatchChanged));

        // Stores the adorner on the text box so the behavior can find it again
        // when the highlight state changes.
        private static readonly DependencyProperty SearchAdornerProperty =
            DependencyProperty.RegisterAttached(
                "SearchAdorner",
                typeof(SearchHighlightAdorner),
                typeof(SearchHighlightBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// EnsureHooks sets this flag, so the four handlers are subscribed at most once per text
        /// box, however often either property changes.
        /// </summary>
        private static readonly DependencyProperty HooksAttachedProperty =
               DependencyProperty.RegisterAttached(
                   "HooksAttached",
                   typeof(bool),
                   typeof(SearchHighlightBehavior),
                   new PropertyMetadata(false));

        public static void SetHighlightTerm(TextBox element, string value)
        {
            element.SetValue(HighlightTermProperty, value);
        }

        public static string GetHighlightTerm(TextBox element)
        {
            return (string)element.GetValue(HighlightTermProperty);
        }

        public static void SetIsActiveMatch(TextBox element, bool value)
        {
            element.SetValue(IsActiveMatchProperty, value);
        }

        public static bool GetIsActiveMatch(TextBox element)
        {
            return (bool)element.GetValue(IsActiveMatchProperty);
        }

        private static void OnHighlightTermChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox textBox)
            {
                return;
            }

            EnsureHooks(textBox);
            // The adorner layer may not exist yet, in which case EnsureAdorner returns null and
            // the call queued at Loaded priority tries again.
            ApplyHighlightState(textBox);

            // Re-apply once the text box has been loaded and laid out
            textBox.Dispatcher.BeginInvoke(new Action(() => ApplyHighlightState(textBox)), DispatcherPriority.Loaded);
        }

        private static void OnIsActiveMatchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox textBox)
            {
                return;
            }

            EnsureHooks(textBox);
            ApplyHighlightState(textBox);
        }

        private static void EnsureHooks(TextBox textBox)
        {
            if ((bool)textBox.GetValue(HooksAttachedProperty))
            {
                return;
            }

            textBox.Loaded += TextBox_Loaded;
            textBox.Unloaded += TextBox_Unloaded;
            textBox.SizeChanged += TextBox_SizeChanged;
            textBox.TextChanged += TextBox_TextChanged;

            textBox.SetValue(HooksAttachedProperty, true);
        }

        /// <summary>
        /// A missing term or an inactive match clears any existing adorner. Otherwise the adorner
        /// is created if needed and given the term.
        /// </summary>
        private static void ApplyHighlightState(TextBox textBox)
        {
            var term = GetHighlightTerm(textBox);
            var isActive = GetIsActiveMatch(textBox);

            if (string.IsNullOrWhiteSpace(term))
            {
                RemoveAdorner(textBox);
                return;
            }

            if (!isActive)
            {
                RemoveAdorner(textBox);
                return;
            }

            // Null means the text box has no adorner layer yet. The Loaded handler or the queued
            // call runs this method again later.
            var adorner = EnsureAdorner(textBox);
            if (adorner is null)
            {
                return;
            }

            adorner.HighlightTerm = term;
            adorner.InvalidateVisual();
        }

        /// <summary>
        /// Reuses the stored adorner, so repeated calls never add a second one to the layer.
        /// </summary>
        private static SearchHighlightAdorner EnsureAdorner(TextBox textBox)
        {
            if (textBox.GetValue(SearchAdornerProperty) is SearchHighlightAdorner existing)
            {
                return existing;
            }

            var layer = AdornerLayer.GetAdornerLayer(textBox);
            if (layer is null)
            {
                return null;
            }

            var adorner = new SearchHighlightAdorner(textBox);
            layer.Add(adorner);
            textBox.SetValue(SearchAdornerProperty, adorner);
            return adorner;
        }

        /// <summary>
        /// Clearing the stored value makes the next EnsureAdorner build and add a fresh adorner.
        /// </summary>
        private static void RemoveAdorner(TextBox textBox)
        {
            if (textBox.GetValue(SearchAdornerProperty) is not SearchHighlightAdorner adorner)
            {
                return;
            }

            AdornerLayer.GetAdornerLayer(textBox)?.Remove(adorner);
            textBox.ClearValue(SearchAdornerProperty);
        }

        /// <summary>
        /// Only repaints and never creates an adorner, so resizing or editing has no effect while
        /// the highlight is off.
        /// </summary>
        private static void InvalidateAdorner(TextBox textBox)
        {
            if (textBox.GetValue(SearchAdornerProperty) is SearchHighlightAdorner adorner)
            {
                adorner.InvalidateVisual();
            }
        }

        /// <summary>
        /// Covers properties that were set before the text box was in a tree with an adorner layer.
        /// </summary>
        private static void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyHighlightState((TextBox)sender);
        }

        private static void TextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            RemoveAdorner((TextBox)sender);
        }

        /// <summary>
        /// Character positions shift when the box resizes or its text changes, so the adorner must
        /// recompute its rectangles.
        /// </summary>
        private static void TextBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateAdorner((TextBox)sender);
        }

        private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            InvalidateAdorner((TextBox)sender);
        }
    }
}
