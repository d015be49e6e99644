/*
 * The two kinds of user that App.UserState can hold.
 */
namespace DalviTec.Helpers
{
    public enum UserState
    {
        IsZenmerexUser,
        IsDemoUser
    }
}
