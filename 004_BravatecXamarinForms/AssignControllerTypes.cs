namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Detail of an authorisation assignment drawn under a nested authorisation group.
    /// </summary>
    public class AssignDetail
    {
    }

    /// <summary>
    /// A window of the authorisation assign controller.
    /// </summary>
    public class Window
    {
    }

    /// <summary>
    /// A control the authorisation assign controller creates for a dependency.
    /// </summary>
    public class Control
    {
    }
}
