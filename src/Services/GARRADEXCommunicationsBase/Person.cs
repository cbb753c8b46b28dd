/*
 * Declares two plain data classes, a person record and a slot type, made only of auto-properties
 * with no behaviour. Both are excluded from code coverage, and nothing here checks or links their
 * values.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Services.GARRADEXCommunicationsBase
{
  [ExcludeFromCodeCoverage]
    public class Person
    {
        public string Security1 { get; set; }
        public string DBID { get; set; }
        public string RefID { get; set; }
        public string GUID { get; set; }
        public int FileStatus { get; set; }
        public string Mnemonic { get; set; }
        /// <summary>
        /// Nullable, so a record can carry no value here, unlike the plain int FileStatus, which
        /// defaults to 0.
        /// </summary>
        public int? PCSUser { get; set; }
        public string ActiveEMISUser { get; set; }
        public string Title { get; set; }
        public string FirstNames { get; set; }
        public string LastName { get; set; }
        public Category Category { get; set; }
        public string NationalCode { get; set; }
        public string PrescriptionCode { get; set; }
        public string GmcCode { get; set; }
        /// <summary>
        /// Kept as raw text; no date parsing happens in this class.
        /// </summary>
        public string ContractStart { get; set; }
        public string ContractualRelationship { get; set; }
        public string Telephone1 { get; set; }
        public string Email { get; set; }
    }
    [ExcludeFromCodeCoverage]
    public class SlotType
    {
        public int ID { get; set; }
        public string Display { get; set; }
        public string Description { get; set; }
        public bool Bookable { get; set; }
        public bool EMISAccess { get; set; }
    }
}
