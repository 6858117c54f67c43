// The shell's files import these namespaces (using directives) but use no type from them. A C#
// namespace exists only while it holds a type, so each holds one internal, unused placeholder that
// keeps those using directives compiling. Namespaces that hold real types (Bravatec.Xamarin.Forms,
// .Menu, .Menu.Enums, .Visuals) need none.

namespace Bravatec.Xamarin.Forms.Controls
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Utils
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Services
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Service
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Helpers
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Barcode
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Inputs
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Fall15
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Map
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Tools
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Renderers
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Data
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Data.Synchronise
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Menu.Abstracts
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Classes
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Helpers
{
    /// <summary>Keeps the namespace in existence for the files that import it.</summary>
    internal static class NamespacePlaceholder
    {
    }
}
