using BelbeVo.Components.Data.Collections;

namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel.Design
{
    /// <summary>
    /// Used as a design-time data context; the base receives null for both constructor arguments.
    /// </summary>
    public class PhoneGroupMembersDesignModel : PhoneGroupMembersViewModel
    {
        private static PhoneGroupMembersDesignModel _instance;
        /// <summary>
        /// Created lazily on first access and shared afterwards. Each class below follows the same
        /// pattern.
        /// </summary>
        public static PhoneGroupMembersDesignModel Instance => (_instance ?? (_instance = new PhoneGroupMembersDesignModel()));

        public PhoneGroupMembersDesignModel() : base(null, null)
        {
        }
    }

    public class DesktopGroupsDesignModel : DesktopGroupsViewModel
    {
        private static DesktopGroupsDesignModel _instance;
        public static DesktopGroupsDesignModel Instance => (_instance ?? (_instance = new DesktopGroupsDesignModel()));

        public DesktopGroupsDesignModel() : base(null)
        {
        }
    }

    public class PhoneContactsDesignModel : PhoneContactsViewModel
    {
        private static PhoneContactsDesignModel _instance;
        public static PhoneContactsDesignModel Instance => (_instance ?? (_instance = new PhoneContactsDesignModel()));

        /// <summary>
        /// Only the comparer is supplied; the first argument is null.
        /// </summary>
        public PhoneContactsDesignModel() : base(null, new RecipientByDisplayNameComparer())
        {
        }
    }

    public class PhoneGroupsDesignModel : PhoneGroupsViewModel
    {
        private static PhoneGroupsDesignModel _instance;
        public static PhoneGroupsDesignModel Instance => (_instance ?? (_instance = new PhoneGroupsDesignModel()));

        public PhoneGroupsDesignModel() : base(null, new ContactGroupByTitleComparer())
        {
        }
    }

    public class SendNewMessageDesignModel : SendNewMessageViewModel
    {
        private static SendNewMessageDesignModel _instance;
        public static SendNewMessageDesignModel Instance => (_instance ?? (_instance = new SendNewMessageDesignModel()));

        /// <summary>
        /// The base constructor still computes the default schedule from the current time.
        /// </summary>
        public SendNewMessageDesignModel()
        {
        }
    }

    public class SendNewMessageRecipientsDesignModel : SendNewMessageRecipientsViewModel
    {
        private static SendNewMessageRecipientsDesignModel _instance;

        public static SendNewMessageRecipientsDesignModel Instance =>
            (_instance ?? (_instance = new SendNewMessageRecipientsDesignModel()));

        public SendNewMessageRecipientsDesignModel()
        {
        }
    }
}
