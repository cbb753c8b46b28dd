/*
 * Holds a postal address as six independent strings, with no validation or formatting.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase
{
    public class address
    {
        /// <summary>
        /// Leaves every property null, to be filled in through the setters.
        /// </summary>
        public address()
        {
            
        }
        /// <summary>
        /// Copies each argument into its matching property, in the same order as the parameters.
        /// </summary>
        public address(string houseNameFlat, string street, string village, string town, string county, string postCode)
        {
            HouseNameFlat = houseNameFlat;
            Street = street;
            Village = village;
            Town = town;
            County = county;
            PostCode = postCode;
        }
        public string HouseNameFlat { get; set; }
        public string Street { get; set; }
        public string Village { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string PostCode { get; set; }
    }
}
