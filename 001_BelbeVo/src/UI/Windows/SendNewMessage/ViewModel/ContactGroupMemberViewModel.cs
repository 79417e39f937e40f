#nullable enable
namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
    /// <summary>
    /// One phone number of a contact group member; picking it adds it as a recipient.
    /// </summary>
    public class ContactGroupMemberViewModel : RecipientViewModel
    {
    }
}
