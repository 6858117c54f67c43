// Stand-in for the phone's screen and for the renderers of Xamarin.Forms.Platform.Android: there is no Android
// here, so the phone shows the top page (modal first) as text and takes typed commands. Pages are made live as
// the renderers would make them: every page on the main page, its navigation stacks and the modal stack has
// IsPlatformEnabled set (so DisplayAlert and DisplayActionSheet reach the screen through MessagingCenter), the
// shown pages are laid out at the screen's size and get Appearing/Disappearing, scroll views finish their
// ScrollToAsync, and web views report Navigated once their source is loaded.
//
// Screen: the title, then each visible element in tree order: labels' text, "[n]" before what can be used
// (buttons, entries, editors, search bars, switches, check boxes, pickers, date pickers, list rows and the controls
// and views with a tap gesture in them, map pins, views with a tap gesture), images by source, web views by address
// or the start of their html, the open alert or action sheet, the activity's overlay, and notices ("open uri: ...",
// errors the app threw on the main thread).
// Commands: tap n (click, tap, row tap; on an entry/editor it presses return, on a search bar search),
// type n text, toggle n, pick n item, date n yyyy-mm-dd, slide n value, answer button, back, show, quit.
// After each command the main thread runs until the app is idle (see MainThread.Settle), then the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The phone: a text screen showing the app's top page, driven by commands (from a test or standard input).
    /// </summary>
    public static class Phone
    {
        #region Fields
        private static readonly object o_Subscriber = new object();
        private static readonly object o_Lock = new object();
        private static readonly List<object> l_Dialogs = new List<object>();
        private static readonly List<string> l_Notices = new List<string>();
        private static readonly List<object> l_Items = new List<object>();
        private static readonly ConditionalWeakTable<WebView, WebViewSource> cwt_Loaded = new ConditionalWeakTable<WebView, WebViewSource>();
        private static HashSet<Page> hs_Live = new HashSet<Page>();
        private static List<Page> l_Shown = new List<Page>();
        private static bool b_Numbered;
        #endregion

        static Phone()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(o_Subscriber, Page.AlertSignalName, (p, a) => AddDialog(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(o_Subscriber, Page.ActionSheetSignalName, (p, a) => AddDialog(a));
        }

        #region Properties
        /// <summary>
        /// How long the main thread must see nothing posted before the app counts as idle (100 ms).
        /// </summary>
        public static TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Whether "quit" was given.
        /// </summary>
        public static bool HasQuit { get; private set; }

        /// <summary>
        /// The text of the overlay the activity shows over the page (a loading overlay), or null when none.
        /// </summary>
        public static string Overlay { get; set; }
        #endregion

        #region Driving
        /// <summary>
        /// Does one command, lets the app settle, and returns the screen.
        /// </summary>
        public static string Run(string command)
        {
            if (!b_Numbered)
            {
                Screen();
            }
            lock (o_Lock)
            {
                l_Notices.Clear();
            }
            string[] sa_Parts = (command ?? "").Trim().Split(new[] { ' ' }, 3);
            string s_Verb = sa_Parts[0].ToLowerInvariant();
            if (s_Verb == "quit")
            {
                HasQuit = true;
                return "";
            }
            // As on Android, the user's input reaches the app through the main thread's queue.
            MainThread.Post(() => Do(command, s_Verb, sa_Parts));
            MainThread.Within(Settle);
            return Screen();
        }

        /// <summary>
        /// Does what the command's user does on the phone.
        /// </summary>
        private static void Do(string command, string verb, string[] parts)
        {
            switch (verb)
            {
                case "":
                case "show":
                    break;
                case "back":
                    Back();
                    break;
                case "answer":
                    Answer(command.Trim().Split(new[] { ' ' }, 2).Skip(1).FirstOrDefault() ?? "");
                    break;
                case "tap":
                case "type":
                case "toggle":
                case "pick":
                case "date":
                case "slide":
                    Use(verb, parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "");
                    break;
                default:
                    Notice("unknown command: " + command.Trim() + " (tap n, type n text, toggle n, pick n item, date n yyyy-mm-dd, slide n value, answer button, back, show, quit)");
                    break;
            }
        }

        /// <summary>
        /// Shows the screen on output and runs the commands read from input until "quit" or the end of input.
        /// </summary>
        public static void RunConsole(TextReader input, TextWriter output)
        {
            output.Write(Run("show"));
            string s_Line;
            while (!HasQuit)
            {
                output.Write("> ");
                output.Flush();
                if ((s_Line = input.ReadLine()) == null)
                {
                    break;
                }
                output.Write(Environment.NewLine + Run(s_Line));
            }
        }

        /// <summary>
        /// Shows the screen on standard output and runs the commands read from standard input.
        /// </summary>
        public static void RunConsole()
        {
            RunConsole(Console.In, Console.Out);
        }

        /// <summary>
        /// Clears the screen for a newly loaded application (Application.Current).
        /// </summary>
        internal static void Load()
        {
            lock (o_Lock)
            {
                l_Dialogs.Clear();
                l_Notices.Clear();
            }
            hs_Live = new HashSet<Page>();
            l_Shown = new List<Page>();
            b_Numbered = false;
            HasQuit = false;
            Overlay = null;
        }

        /// <summary>
        /// Adds a line shown under the next screen.
        /// </summary>
        public static void Notice(string text)
        {
            lock (o_Lock)
            {
                l_Notices.Add(text);
            }
        }

        private static void Settle()
        {
            MainThread.Settle(Refresh, e =>
            {
                Console.Error.WriteLine(e);
                Notice("error: " + e.GetType().Name + ": " + e.Message);
            }, QuietPeriod, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(60));
        }
        #endregion

        #region Commands
        private static void Use(string verb, string number, string argument)
        {
            int i_Number;
            if (!int.TryParse(number, out i_Number) || i_Number < 1 || i_Number > l_Items.Count)
            {
                Notice("no item [" + number + "] on the screen");
                return;
            }
            if (TopDialog() != null)
            {
                Notice("answer the open dialog first (or back)");
                return;
            }
            object o_Item = l_Items[i_Number - 1];
            VisualElement ve_Item = o_Item as VisualElement;
            if (ve_Item != null && !ve_Item.IsEnabled)
            {
                Notice("[" + number + "] is disabled");
                return;
            }
            if (verb == "tap")
            {
                Tap(o_Item);
            }
            else if (verb == "type" && o_Item is InputView)
            {
                Focus(ve_Item, true);
                ((InputView)o_Item).Text = argument;
                Focus(ve_Item, false);
            }
            else if (verb == "toggle" && (o_Item is Switch || o_Item is CheckBox))
            {
                Tap(o_Item);
            }
            else if (verb == "pick" && o_Item is Picker)
            {
                Picker p = (Picker)o_Item;
                int i_Index = p.Items.ToList().FindIndex(s => string.Equals(s, argument.Trim(), StringComparison.OrdinalIgnoreCase));
                if (i_Index < 0)
                {
                    Notice("[" + number + "] has no item " + argument);
                    return;
                }
                Focus(p, true);
                p.SelectedIndex = i_Index;
                Focus(p, false);
            }
            else if (verb == "date" && o_Item is DatePicker)
            {
                DateTime dt_Date;
                if (!DateTime.TryParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_Date))
                {
                    Notice("date wants yyyy-mm-dd");
                    return;
                }
                Focus(ve_Item, true);
                ((DatePicker)o_Item).Date = dt_Date;
                Focus(ve_Item, false);
            }
            else if (verb == "slide" && o_Item is Slider)
            {
                double d_Value;
                if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out d_Value))
                {
                    Notice("slide wants a number");
                    return;
                }
                ((Slider)o_Item).Value = d_Value;
            }
            else
            {
                Notice("[" + number + "] can't be used with " + verb);
            }
        }

        /// <summary>
        /// What a finger on the item does.
        /// </summary>
        private static void Tap(object item)
        {
            if (item is Row)
            {
                // A finger on a row whose view has a tap gesture is taken by the gesture.
                Row r = (Row)item;
                View v_Cell = r.c_Cell is ViewCell ? ((ViewCell)r.c_Cell).View : null;
                if (v_Cell != null && Taps(v_Cell).Any())
                {
                    Tap(v_Cell);
                }
                else
                {
                    r.lv_List.NotifyRowTapped(r.i_Index, r.c_Cell);
                }
            }
            else if (item is Button)
            {
                ((Button)item).SendClicked();
            }
            else if (item is ImageButton)
            {
                ((ImageButton)item).SendClicked();
            }
            else if (item is Maps.Pin)
            {
                ((Maps.Pin)item).SendTap();
            }
            else if (item is Switch)
            {
                ((Switch)item).IsToggled = !((Switch)item).IsToggled;
            }
            else if (item is CheckBox)
            {
                ((CheckBox)item).IsChecked = !((CheckBox)item).IsChecked;
            }
            else if (item is SearchBar)
            {
                ((ISearchBarController)item).OnSearchButtonPressed();
            }
            else if (item is Entry)
            {
                ((Entry)item).SendCompleted();
            }
            else if (item is Editor)
            {
                ((Editor)item).SendCompleted();
            }
            else if (item is View && Taps((View)item).Any())
            {
                foreach (TapGestureRecognizer tgr in Taps((View)item).ToList())
                {
                    tgr.SendTapped((View)item);
                }
            }
            else
            {
                // Pickers, date pickers and sliders take their value by pick n item / date n yyyy-mm-dd / slide n value.
                Notice("use pick, date or slide on it");
            }
        }

        /// <summary>
        /// Tells the view it got or lost the focus, as the renderer does when the user enters and leaves it.
        /// </summary>
        private static void Focus(VisualElement element, bool focused)
        {
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }

        private static void Answer(string button)
        {
            object o_Dialog = TopDialog();
            AlertArguments aa_Alert = o_Dialog as AlertArguments;
            ActionSheetArguments asa_Sheet = o_Dialog as ActionSheetArguments;
            string s_Match = DialogButtons(o_Dialog).FirstOrDefault(s => string.Equals(s, button.Trim(), StringComparison.OrdinalIgnoreCase));
            if (o_Dialog == null || s_Match == null)
            {
                Notice(o_Dialog == null ? "no dialog is open" : "the dialog has no button " + button);
                return;
            }
            CloseDialog(o_Dialog);
            if (aa_Alert != null)
            {
                aa_Alert.SetResult(s_Match == aa_Alert.Accept);
            }
            else
            {
                asa_Sheet.SetResult(s_Match);
            }
        }

        /// <summary>
        /// Android's back key: an open dialog is cancelled, else the top page (modal first) handles it.
        /// </summary>
        private static void Back()
        {
            object o_Dialog = TopDialog();
            if (o_Dialog != null)
            {
                CloseDialog(o_Dialog);
                if (o_Dialog is AlertArguments)
                {
                    ((AlertArguments)o_Dialog).SetResult(false);
                }
                else
                {
                    ((ActionSheetArguments)o_Dialog).SetResult(null);
                }
                return;
            }
            Application a_App = Application.Current;
            if (a_App == null || a_App.MainPage == null)
            {
                return;
            }
            Page p_Root = a_App.NavigationProxy.ModalStack.LastOrDefault() ?? a_App.MainPage;
            if (!p_Root.SendBackButtonPressed())
            {
                Notice("back: nothing to go back to (on a phone the app would close)");
            }
        }
        #endregion

        #region Dialogs
        private static void AddDialog(object arguments)
        {
            lock (o_Lock)
            {
                l_Dialogs.Add(arguments);
            }
        }

        private static object TopDialog()
        {
            lock (o_Lock)
            {
                return l_Dialogs.LastOrDefault();
            }
        }

        private static void CloseDialog(object dialog)
        {
            lock (o_Lock)
            {
                l_Dialogs.Remove(dialog);
            }
        }

        private static IEnumerable<string> DialogButtons(object dialog)
        {
            AlertArguments aa_Alert = dialog as AlertArguments;
            ActionSheetArguments asa_Sheet = dialog as ActionSheetArguments;
            IEnumerable<string> l_Buttons = aa_Alert != null
                ? new[] { aa_Alert.Accept, aa_Alert.Cancel }
                : asa_Sheet != null ? (asa_Sheet.Buttons ?? new string[0]).Concat(new[] { asa_Sheet.Destruction, asa_Sheet.Cancel }) : new string[0];
            return l_Buttons.Where(s => s != null);
        }
        #endregion

        #region Making pages live
        /// <summary>
        /// What the renderers do as pages come and go: runs when the main thread's queue has emptied. True when
        /// the pages shown changed or web views were loaded.
        /// </summary>
        private static bool Refresh()
        {
            Application a_App = Application.Current;
            if (a_App == null || a_App.MainPage == null)
            {
                return false;
            }
            HashSet<Page> hs_Now = new HashSet<Page>();
            AddPages(a_App.MainPage, hs_Now);
            foreach (Page p in a_App.NavigationProxy.ModalStack)
            {
                AddPages(p, hs_Now);
            }
            foreach (Page p in hs_Now.Where(p => !p.IsPlatformEnabled))
            {
                p.IsPlatformEnabled = true;
            }
            foreach (Page p in hs_Live.Where(p => !hs_Now.Contains(p)))
            {
                p.IsPlatformEnabled = false;
            }
            hs_Live = hs_Now;

            List<Page> l_Now = ShownPages(a_App);
            List<Page> l_Before = l_Shown;
            l_Shown = l_Now;
            for (int i = l_Before.Count - 1; i >= 0; i--)
            {
                if (!l_Now.Contains(l_Before[i]))
                {
                    l_Before[i].SendDisappearing();
                }
            }
            foreach (Page p in l_Now.Where(p => !l_Before.Contains(p)))
            {
                p.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
                p.SendAppearing();
            }

            List<WebView> l_Loads = new List<WebView>();
            foreach (Page p in hs_Now)
            {
                Attach(p, l_Loads);
            }
            foreach (WebView wv in l_Loads)
            {
                WebViewSource wvs_Source = wv.Source;
                cwt_Loaded.AddOrUpdate(wv, wvs_Source);
                UrlWebViewSource uwvs_Url = wvs_Source as UrlWebViewSource;
                MainThread.Post(() => wv.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, wvs_Source, uwvs_Url != null ? uwvs_Url.Url : null, WebNavigationResult.Success)));
            }
            return l_Loads.Count > 0 || !l_Now.SequenceEqual(l_Before);
        }

        private static void AddPages(Page page, HashSet<Page> pages)
        {
            pages.Add(page);
            foreach (Page p in ((IElementController)page).LogicalChildren.OfType<Page>())
            {
                AddPages(p, pages);
            }
        }

        /// <summary>
        /// The pages on the screen, from the top root (modal first) to the page inside its containers.
        /// </summary>
        private static List<Page> ShownPages(Application app)
        {
            List<Page> l_Pages = new List<Page>();
            Page p = app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;
            while (p != null)
            {
                l_Pages.Add(p);
                IPageContainer<Page> ipc_Container = p as IPageContainer<Page>;
                p = ipc_Container != null ? ipc_Container.CurrentPage : null;
            }
            return l_Pages;
        }

        /// <summary>
        /// Hooks the scroll views and finds the web views with a source not yet loaded, in the page's views.
        /// </summary>
        private static void Attach(Element element, List<WebView> loads)
        {
            foreach (Element e in ((IElementController)element).LogicalChildren.Where(e => !(e is Page)))
            {
                ScrollView sv = e as ScrollView;
                if (sv != null)
                {
                    sv.ScrollToRequested -= OnScrollToRequested;
                    sv.ScrollToRequested += OnScrollToRequested;
                }
                WebView wv = e as WebView;
                WebViewSource wvs_Loaded;
                if (wv != null && wv.Source != null && !(cwt_Loaded.TryGetValue(wv, out wvs_Loaded) && wvs_Loaded == wv.Source))
                {
                    loads.Add(wv);
                }
                Attach(e, loads);
            }
        }

        /// <summary>
        /// Scrolls as asked, then reports the scroll finished (so ScrollToAsync completes).
        /// </summary>
        private static void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            ScrollView sv = (ScrollView)sender;
            MainThread.Post(() =>
            {
                if (e.Mode == ScrollToMode.Position)
                {
                    sv.SetScrolledPosition(e.ScrollX, e.ScrollY);
                }
                sv.SendScrollFinished();
            });
        }
        #endregion

        #region Screen
        /// <summary>
        /// The screen as text: the shown page, the open dialog and the notices. Numbers it shows are what the
        /// next command's n refers to.
        /// </summary>
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            l_Items.Clear();
            b_Numbered = true;
            Application a_App = Application.Current;
            if (a_App == null || a_App.MainPage == null)
            {
                sb.AppendLine("(no app)");
            }
            else
            {
                Page p_Leaf = ShownPages(a_App).Last();
                sb.AppendLine("== " + (string.IsNullOrEmpty(p_Leaf.Title) ? "" : p_Leaf.Title + " ") + "(" + p_Leaf.GetType().Name + ") ==");
                WriteChildren(p_Leaf, sb);
            }
            if (Overlay != null)
            {
                sb.AppendLine("-- overlay: " + Overlay + " --");
            }
            object o_Dialog = TopDialog();
            if (o_Dialog is AlertArguments)
            {
                AlertArguments aa_Alert = (AlertArguments)o_Dialog;
                sb.AppendLine("-- alert: " + aa_Alert.Title + " --");
                if (!string.IsNullOrEmpty(aa_Alert.Message))
                {
                    sb.AppendLine(aa_Alert.Message);
                }
            }
            else if (o_Dialog is ActionSheetArguments)
            {
                sb.AppendLine("-- action sheet: " + ((ActionSheetArguments)o_Dialog).Title + " --");
            }
            if (o_Dialog != null)
            {
                sb.AppendLine("answer: " + string.Join(" | ", DialogButtons(o_Dialog)));
            }
            lock (o_Lock)
            {
                foreach (string s in l_Notices)
                {
                    sb.AppendLine(s);
                }
            }
            return sb.ToString();
        }

        private static void WriteChildren(Element element, StringBuilder sb)
        {
            foreach (Element e in ((IElementController)element).LogicalChildren.Where(e => !(e is Page)).ToList())
            {
                Write(e, sb);
            }
        }

        private static void Write(Element element, StringBuilder sb)
        {
            VisualElement ve = element as VisualElement;
            if (ve == null || !ve.IsVisible)
            {
                return;
            }
            bool b_Tap = element is View && Taps((View)element).Any();
            string s_Line = Describe(element);
            if (s_Line != null)
            {
                if (b_Tap || IsUsable(element))
                {
                    Item(element, s_Line, sb);
                }
                else if (s_Line.Length > 0)
                {
                    sb.AppendLine(s_Line);
                }
                if (element is ListView)
                {
                    ListView lv = (ListView)element;
                    for (int i = 0; i < lv.TemplatedItems.Count; i++)
                    {
                        Cell c = lv.TemplatedItems[i];
                        Item(new Row { lv_List = lv, i_Index = i, c_Cell = c }, "row: " + CellText(c), sb);
                        if (c is ViewCell && ((ViewCell)c).View != null)
                        {
                            WriteRowTaps(((ViewCell)c).View, sb);
                        }
                    }
                }
                if (element is Maps.Map)
                {
                    foreach (Maps.Pin p in ((Maps.Map)element).Pins.ToList())
                    {
                        Item(p, "pin: " + OneLine(p.Label), sb);
                    }
                }
                return;
            }
            if (b_Tap)
            {
                if (!HasUsable(element))
                {
                    Item(element, Texts(element), sb);
                    return;
                }
                Item(element, "tap:", sb);
            }
            WriteChildren(element, sb);
        }

        /// <summary>
        /// The controls (entries, pickers, switches ...) and the views with a tap gesture inside a list row (an icon
        /// at its end ...), each as an item of its own, usable as on a phone.
        /// </summary>
        private static void WriteRowTaps(Element element, StringBuilder sb)
        {
            foreach (Element e in ((IElementController)element).LogicalChildren)
            {
                VisualElement ve = e as VisualElement;
                if (ve == null || !ve.IsVisible)
                {
                    continue;
                }
                if (IsUsable(e))
                {
                    Item(e, "  " + Describe(e), sb);
                    continue;
                }
                if (e is View && Taps((View)e).Any())
                {
                    Item(e, "row tap: " + Texts(e.Parent ?? e), sb);
                }
                WriteRowTaps(e, sb);
            }
        }

        private static void Item(object item, string text, StringBuilder sb)
        {
            l_Items.Add(item);
            VisualElement ve = item as VisualElement;
            sb.AppendLine("[" + l_Items.Count + "] " + text + (ve != null && !ve.IsEnabled ? " (disabled)" : ""));
        }

        /// <summary>
        /// The line for a control or leaf view; "" for one that shows nothing, null for a container.
        /// </summary>
        private static string Describe(Element e)
        {
            if (e is Label)
            {
                Label l = (Label)e;
                return OneLine(l.FormattedText != null ? l.FormattedText.ToString() : l.Text);
            }
            if (e is Button)
            {
                Button b = (Button)e;
                return "button \"" + OneLine(b.Text) + "\"" + (string.IsNullOrEmpty(b.Text) && b.ImageSource != null ? " image: " + ImageName(b.ImageSource) : "");
            }
            if (e is ImageButton)
            {
                return "image button: " + ImageName(((ImageButton)e).Source);
            }
            if (e is SearchBar)
            {
                SearchBar sb = (SearchBar)e;
                return "search \"" + sb.Placeholder + "\": " + sb.Text;
            }
            if (e is Entry)
            {
                Entry en = (Entry)e;
                return "entry \"" + en.Placeholder + "\": " + (en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text);
            }
            if (e is Editor)
            {
                Editor ed = (Editor)e;
                return "editor \"" + ed.Placeholder + "\": " + OneLine(ed.Text);
            }
            if (e is Switch)
            {
                return "switch: " + (((Switch)e).IsToggled ? "on" : "off");
            }
            if (e is CheckBox)
            {
                return "checkbox: " + (((CheckBox)e).IsChecked ? "on" : "off");
            }
            if (e is Picker)
            {
                Picker p = (Picker)e;
                return "picker \"" + p.Title + "\": " + string.Join(" | ", p.Items) + " > " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "(none)");
            }
            if (e is DatePicker)
            {
                return "date: " + ((DatePicker)e).Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            if (e is Slider)
            {
                Slider sl = (Slider)e;
                return "slider " + sl.Minimum.ToString(CultureInfo.InvariantCulture) + ".." + sl.Maximum.ToString(CultureInfo.InvariantCulture) + ": " + sl.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (e is TimePicker)
            {
                return "time: " + ((TimePicker)e).Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
            }
            if (e is Image)
            {
                return "image: " + ImageName(((Image)e).Source);
            }
            if (e is WebView)
            {
                WebViewSource wvs = ((WebView)e).Source;
                return wvs is UrlWebViewSource ? "web: " + ((UrlWebViewSource)wvs).Url
                    : wvs is HtmlWebViewSource ? "web: html \"" + Snippet(((HtmlWebViewSource)wvs).Html) + "\"" : "web: (empty)";
            }
            if (e is ActivityIndicator)
            {
                return ((ActivityIndicator)e).IsRunning ? "(busy)" : "";
            }
            if (e is ListView || e is Maps.Map)
            {
                return "";
            }
            return null;
        }

        private static bool IsUsable(Element e)
        {
            return e is Button || e is ImageButton || e is InputView || e is Switch || e is CheckBox || e is Picker || e is DatePicker || e is Slider;
        }

        private static bool HasUsable(Element element)
        {
            return ((IElementController)element).LogicalChildren.Any(e => e is VisualElement && ((VisualElement)e).IsVisible
                && (IsUsable(e) || e is ListView || (e is View && Taps((View)e).Any()) || HasUsable(e)));
        }

        private static IEnumerable<TapGestureRecognizer> Taps(View v)
        {
            return v.GestureRecognizers.OfType<TapGestureRecognizer>();
        }

        /// <summary>
        /// The visible texts inside a view (labels and buttons), else its images.
        /// </summary>
        private static string Texts(Element element)
        {
            List<string> l_Texts = new List<string>();
            List<string> l_Images = new List<string>();
            CollectTexts(element, l_Texts, l_Images);
            return string.Join(" | ", l_Texts.Count > 0 ? l_Texts : l_Images);
        }

        private static void CollectTexts(Element element, List<string> texts, List<string> images)
        {
            VisualElement ve = element as VisualElement;
            if (ve != null && !ve.IsVisible)
            {
                return;
            }
            string s_Text = element is Label || element is Button || element is Entry ? Describe(element) : null;
            if (!string.IsNullOrWhiteSpace(s_Text))
            {
                texts.Add(s_Text);
            }
            else if (element is Image)
            {
                images.Add(Describe(element));
            }
            foreach (Element e in ((IElementController)element).LogicalChildren)
            {
                CollectTexts(e, texts, images);
            }
        }

        private static string CellText(Cell c)
        {
            if (c is TextCell)
            {
                TextCell tc = (TextCell)c;
                return OneLine(tc.Text) + (string.IsNullOrEmpty(tc.Detail) ? "" : " | " + OneLine(tc.Detail));
            }
            if (c is ViewCell && ((ViewCell)c).View != null)
            {
                return Texts(((ViewCell)c).View);
            }
            return Texts(c);
        }

        /// <summary>
        /// An image source by name: file, address, glyph, or the resource name ImageSource.FromResource keeps.
        /// </summary>
        private static string ImageName(ImageSource source)
        {
            if (source is FileImageSource)
            {
                return ((FileImageSource)source).File;
            }
            if (source is UriImageSource)
            {
                return Convert.ToString(((UriImageSource)source).Uri);
            }
            if (source is FontImageSource)
            {
                return ((FontImageSource)source).Glyph;
            }
            if (source is StreamImageSource)
            {
                return ResourceName(((StreamImageSource)source).Stream) ?? "(stream)";
            }
            return "(none)";
        }

        /// <summary>
        /// The string a stream source's delegate keeps (for FromResource, the resource's name), looked up by
        /// reflection on the delegates' closures.
        /// </summary>
        private static string ResourceName(Delegate d)
        {
            if (d == null || d.Target == null)
            {
                return null;
            }
            foreach (FieldInfo fi in d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object o_Value = fi.GetValue(d.Target);
                string s_Name = o_Value as string ?? ResourceName(o_Value as Delegate);
                if (s_Name != null)
                {
                    return s_Name;
                }
            }
            return null;
        }

        private static string Snippet(string html)
        {
            string s_Text = Regex.Replace(Regex.Replace(html ?? "", "<(script|style)[^>]*>.*?</\\1>|<[^>]+>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "\\s+", " ").Trim();
            return s_Text.Length > 60 ? s_Text.Substring(0, 60) + "..." : s_Text;
        }

        private static string OneLine(string text)
        {
            return Regex.Replace(text ?? "", "\\s*\\n\\s*", " / ").Trim();
        }
        #endregion

        #region Nested types
        /// <summary>
        /// A list view's row on the screen.
        /// </summary>
        private sealed class Row
        {
            public ListView lv_List;
            public int i_Index;
            public Cell c_Cell;
        }
        #endregion
    }
}
