/*
 * Declares an empty internal class in the Droid namespace.
 */
namespace DalviTec.Droid
{
    class android
    {
    }
}
