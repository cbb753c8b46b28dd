/*
 * Carries a CRM contact's id and name and whether the record was confirmed.
 */
namespace ZalsaTor.Models.Data
{
    public class CRM
    {
        public string contactId { get; set; }
        public string contactName { get; set; }

        public bool crmRecordConfirmed { get; set; }
    }
}
