namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A callback that answers yes or no (menu tile visibility and config overrides).
    /// </summary>
    public delegate bool BooleanDelegate();

    /// <summary>
    /// A callback that returns a value of type T.
    /// </summary>
    public delegate T Delegate<T>();
}
