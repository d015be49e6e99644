/*
 * Pairs a status and timestamp with a plain string response.
 */
namespace DalviTec.Models
{
    public class ALResponseModel
    {
        public string status { get; set; }
        public long generatedAt { get; set; }

        public string response { get; set; }
    }
}
