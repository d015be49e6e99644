/*
 * Holds a user id and an application id together.
 */
namespace DalviTec.Models
{
    public class ALUserRegisterModel
    {
        public string userId { get; set; }
        public string applicationId { get; set; }

    }
}
