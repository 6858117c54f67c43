// Stand-ins for types owned by other helpers (the menu framework, the plug-in and Maps stand-ins),
// so that this branch compiles on its own. This file is deleted when the branches are merged.

using System;
using System.ComponentModel;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>Placeholder for the menu framework's MenuData.</summary>
    public class MenuData
    {
    }

    /// <summary>Placeholder for the menu framework's MenuTile.</summary>
    public class MenuTile
    {
    }
}

