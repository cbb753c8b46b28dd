/*
 * Request typed updateStatus that carries an integer status code and draws its own random id.
 */
namespace ZalsaTor.Models.Requests
{
    public class StatusUpdateRequest
    {
        public string type { get; set; } = "updateStatus";
        public int status { get; set; }
        public int id { get; set; } = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
    }
}
