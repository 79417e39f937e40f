namespace BelbeVo.Components.Data.Contacts
{
    /// <summary>
    /// A contact group of the phone; the summary counts are its members and those with a phone.
    /// </summary>
    public class ContactGroupData
    {
        public long Id { get; set; }
        public string AccountType { get; set; }
        public string AccountName { get; set; }
        public string Title { get; set; }
        public bool GroupVisible { get; set; }
        public int SummaryCount { get; set; }
        public int SummaryWithPhonesCount { get; set; }
    }
}
