// Stand-in for the core Android types (Context, Bundle, Activity); the device in Headless runs them.
namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
    }
}
