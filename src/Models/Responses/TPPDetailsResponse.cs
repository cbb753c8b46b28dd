/*
 * Holds a single TPP id string and, unlike its neighbours, is not excluded from coverage.
 */
namespace ZalsaTor.Models.Responses
{
    public class TPPDetailsResponse
    {
        public string tppId { get; set; }
    }
}
