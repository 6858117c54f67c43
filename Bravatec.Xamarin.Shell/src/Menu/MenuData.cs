/*
 * Backs the inherited Actions property with a private dictionary that starts empty, so entries can
 * be added at once; setting Actions replaces the whole dictionary.
 */
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Shell.Menu
{
    public class MenuData : Bravatec.Xamarin.Forms.Menu.MenuData
    {
        public override Dictionary<string, Action> Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                _actions = value;
            }
        }
        Dictionary<string, Action> _actions = new Dictionary<string, Action>();
    }
}
