/*
 * Holds a TPP address as seven separate strings, all null after construction; house name and
 * number stay apart, unlike the single HouseNameFlat in address.
 */
namespace ZalsaTor.Services.TPPCommunications
{ 
    public class TPPAddress
    {
        public TPPAddress()
        {
            
        }
        public string HouseName { get; set; }
        public string HouseNumber { get; set; }
        public string Road { get; set; }
        public string Locality { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string Postcode { get; set; }
    }
}
