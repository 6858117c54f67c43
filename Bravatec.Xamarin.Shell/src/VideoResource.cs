/*
 * Enumerates how a resource is handled, plus the Videos and Playlists tab choices.
 */
namespace Bravatec.Xamarin.Shell
{
    public enum ResourceHandlerType
    {
        Video,
        YouTube,
        Unsupported,
        Link,
        Regular,
        Undefined
    }

    public enum VideoTab
    {
        Videos,
        Playlists
    }
}
