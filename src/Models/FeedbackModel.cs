/*
 * Carries one feedback message with the sender's name and email, tagged with client, company and
 * unit IDs.
 */
namespace DalviTec.Models
{
    public class FeedbackModel
    {
        public string ClientID { get; set; }
        public short CompanyID { get; set; }
        public short UnitID { get; set; }

        public string Name { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
    }
}
