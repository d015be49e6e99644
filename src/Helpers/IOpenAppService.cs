using System.Threading.Tasks;

namespace DalviTec.Helpers
{
    /// <summary>
    /// Starts another app on the device; false when it is not installed.
    /// </summary>
    public interface IOpenAppService
    {
        Task<bool> Launch(string packageName);
    }
}
