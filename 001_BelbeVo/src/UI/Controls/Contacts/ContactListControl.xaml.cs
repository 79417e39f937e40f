/*
 * Lets a contact list report which row was pressed. A left-button preview handler expects a
 * ContactListItemControl as sender, wraps it in ContactListItemClickEventArgs and raises the base
 * class's ItemSelectedRoutedEvent from the list. A GetAllContactsCommand dependency property holds
 * a command that the list's host supplies.
 */
using BelbeVo.Components.Data.Collections;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelbeVo.UI.Controls.Contacts
{
    /// <summary>
    /// Event data that adds the pressed item control, so handlers along the route can tell which
    /// row was hit.
    /// </summary>
    public class ContactListItemClickEventArgs : RoutedEventArgs
    {
        public ContactListItemClickEventArgs(RoutedEvent routedEvent, ContactListItemControl conversationListItemControl) : base(routedEvent)
        {
            ContactListItemControl = conversationListItemControl;
        }

        public ContactListItemControl ContactListItemControl { get; }
    }

    /// <summary>
    /// Interaction logic for ContactListControl.xaml
    /// </summary>
    public partial class ContactListControl : ListUserControl
    {
        public ContactListControl()
        {
            InitializeComponent();
        }

#pragma warning disable S3887 // Mutable, non-public fields should not be "readonly"
        /// <summary>
        /// No metadata is given, so the command stays null until it is set or bound.
        /// </summary>
        private static readonly DependencyProperty GetAllContactsCommandProperty = DependencyProperty.Register(
            "GetAllContactsCommand",
            typeof(ICommand),
            typeof(ContactListControl));
#pragma warning restore S3887 // Mutable, non-public fields should not be "readonly"

        /// <summary>
        /// Příkaz spouštějící získání všech kontaktů v konverzaci.
        /// </summary>
        public ICommand GetAllContactsCommand
        {
            get { return (ICommand)GetValue(GetAllContactsCommandProperty); }
            set { SetValue(GetAllContactsCommandProperty, value); }
        }

        private void ItemTemplateControl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A null sender or a sender of any other type throws instead of raising an event with
            // no item.
            if (!(sender is ContactListItemControl itemControl))
            {
                throw new Exception("Invalid ContactListItemControl object (sender cast is NULL).");
            }

            var evt = new ContactListItemClickEventArgs(ItemSelectedRoutedEvent, itemControl);
            // The preview event is not marked handled, so the press still reaches the item after
            // this event is raised.
            RaiseEvent(evt);
        }
    }
}
