// Stands in for the phone's screen and the user's finger: the page on screen and the popups on it as
// text lines (element type, x:Name, text or value, list rows with the texts and values they show), and
// the commands that act on them. A list's rows are made from its item template as the platform makes
// them; an element that is not visible (itself or a parent, or in a grid column or row of no size) is
// neither written nor found.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Nfc;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    /// <summary>The screen.</summary>
    public static class Screen
    {
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, Element>> made = new ConditionalWeakTable<ItemsView, Dictionary<object, Element>>();
        private static readonly Timer later = new Timer(_ => Print());
        private static string shown;

        /// <summary>Gets the pages on screen: the current page, then the popups on it.</summary>
        public static IEnumerable<Page> Pages
        {
            get
            {
                Page main = Application.Current?.MainPage;
                if (main == null)
                    yield break;
                yield return Current(main);
                foreach (Page modal in main.Navigation.ModalStack)
                    yield return Current(modal);
            }
        }

        private static Page Current(Page page) =>
            page is NavigationPage navigation ? Current(navigation.CurrentPage)
            : page is FlyoutPage flyout ? Current(flyout.IsPresented ? flyout.Flyout : flyout.Detail)
            : page is TabbedPage tabs && tabs.CurrentPage != null ? Current(tabs.CurrentPage)
            : page;

        /// <summary>Gets the pages shown as Forms' Android platform has them: the main page or the top modal page (a
        /// popup shows over the page under it), the current page of each navigation or tabbed page and both pages
        /// of a flyout page.</summary>
        internal static IEnumerable<Page> Shown()
        {
            Page main = Application.Current?.MainPage;
            if (main == null)
                return Enumerable.Empty<Page>();
            List<Page> modals = main.Navigation.ModalStack.ToList();
            int under = modals.FindLastIndex(page => !(page is PopupPage));
            return new[] { under < 0 ? main : modals[under] }.Concat(modals.Skip(under + 1)).SelectMany(Chain);
        }

        private static IEnumerable<Page> Chain(Page page) =>
            page == null ? Enumerable.Empty<Page>()
            : page is FlyoutPage flyout ? new[] { page }.Concat(Chain(flyout.Flyout)).Concat(Chain(flyout.Detail))
            : page is IPageContainer<Page> container ? new[] { page }.Concat(Chain(container.CurrentPage))
            : new[] { page };

        #region Writing

        /// <summary>Writes the pages on screen when they changed since last written (or when <paramref name="always"/>).</summary>
        public static void Print(bool always = false)
        {
            lock (later)
            {
                var lines = new List<string>();
                try
                {
                    foreach (Page page in Pages)
                    {
                        lines.Add("== " + page.GetType().Name + Name(page) + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
                        foreach (ToolbarItem item in page.ToolbarItems)
                            lines.Add("  ToolbarItem \"" + item.Text + "\"");
                        Print(page, 1, lines);
                    }
                }
                catch (InvalidOperationException)
                {
                    // a list changed while it was written: it is written again when it is done
                    Later();
                    return;
                }
                string text = string.Join(Environment.NewLine, lines);
                if (always || text != shown)
                    Phone.Show(text);
                shown = text;
            }
        }

        /// <summary>Writes the pages on screen in a moment: a list or a visibility changed, and more changes may follow.</summary>
        internal static void Later() => later.Change(200, Timeout.Infinite);

        /// <summary>Follows an element put on a page: a change of its visibility or of its list's items writes the screen again.</summary>
        internal static void Watch(Element element)
        {
            element.PropertyChanged -= ElementChanged;
            element.PropertyChanged += ElementChanged;
            WatchItems(element);
        }

        private static void ElementChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName || e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName)
            {
                WatchItems((Element)sender);
                Later();
            }
            // new items: as the platform's adapter, the list makes its rows anew (bound afresh)
            if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName && sender is ItemsView items && made.TryGetValue(items, out var views))
            {
                lock (views)
                {
                    foreach (Element view in views.Values.Where(view => view != null))
                        items.RemoveLogicalChild(view);
                    views.Clear();
                }
            }
        }

        private static void WatchItems(Element element)
        {
            if (Items(element) is INotifyCollectionChanged items)
            {
                items.CollectionChanged -= ItemsChanged;
                items.CollectionChanged += ItemsChanged;
            }
        }

        private static void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Later();

        private static void Print(Element element, int depth, List<string> lines)
        {
            foreach (Element child in Children(element))
            {
                string text = Text(child);
                bool list = child is ItemsView || child is ListView;
                bool named = text != null || child.StyleId != null || list;
                if (named)
                    lines.Add(new string(' ', depth * 2) + child.GetType().Name + Name(child) + (text == null ? "" : " " + text));
                if (list)
                    lines.AddRange(Rows(child).Select(row => new string(' ', depth * 2 + 2) + (row.Header ? "+ " : "- ") + RowText(row.Item, row.View)));
                else if (child is Picker picker)
                    lines.AddRange(picker.Items.Select(item => new string(' ', depth * 2 + 2) + "- " + item));
                else
                    Print(child, named ? depth + 1 : depth, lines);
            }
        }

        private static string Name(Element element) => element.StyleId == null ? "" : " #" + element.StyleId;

        private static string Text(Element element) => element switch
        {
            Label label => Quote(Caption(label)),
            Button button => "[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)"),
            Entry entry => "[" + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text) + "]" + (string.IsNullOrEmpty(entry.Text) && !string.IsNullOrEmpty(entry.Placeholder) ? " " + Quote(entry.Placeholder) : ""),
            Editor editor => "[" + editor.Text + "]",
            Switch toggle => toggle.IsToggled ? "(on)" : "(off)",
            CheckBox check => check.IsChecked ? "[x]" : "[ ]",
            RadioButton radio => string.Join(" ", new[] { radio.IsChecked ? "(o)" : "( )", Quote(Caption(radio)) }.Where(text => text != null)),
            Picker picker => "<" + picker.SelectedItem + "> " + Quote(picker.Title),
            DatePicker date => "<" + date.Date.ToShortDateString() + ">",
            TimePicker time => "<" + time.Time + ">",
            ProgressBar progress => (int)(progress.Progress * 100) + "%",
            ActivityIndicator busy => busy.IsRunning ? "(busy)" : null,
            Image image when image.Source is FileImageSource file => "(" + file.File + ")",
            TextCell cell => string.Join(" ", new[] { Quote(cell.Text), Quote(cell.Detail) }.Where(text => text != null)),
            // a web view (of Forms or the app's own) shows the page its renderer's native web view loaded
            View view when (Xamarin.Forms.Platform.Android.Platform.GetRenderer(view).View as Android.Views.ViewGroup)?.GetChildAt(0) is Android.Webkit.WebView page =>
                "<" + page.Url + "> " + Quote(page.Text == null ? null : Regex.Replace(page.Text, @"\s+", " ").Trim()),
            _ => null,
        };

        /// <summary>The text an element is found by: a label's or button's text, an entry's placeholder, a radio button's content.</summary>
        private static string Caption(Element element) => element switch
        {
            Label label => label.Text ?? label.FormattedText?.ToString(),
            Button button => button.Text,
            Entry entry => entry.Placeholder,
            Editor editor => editor.Placeholder,
            RadioButton radio => radio.Content?.ToString(),
            Picker picker => picker.Title,
            TextCell cell => cell.Text,
            _ => null,
        };

        private static string Quote(string text) => string.IsNullOrEmpty(text) ? null : "\"" + text + "\"";

        #endregion

        #region Lists

        private static IEnumerable Items(Element element) => element switch
        {
            ListView list => list.ItemsSource,
            ItemsView items => items.ItemsSource,
            _ => null,
        };

        /// <summary>Gets the rows shown of a list: each item with the view (or cell) made for it from the item template,
        /// none when the list has no template; a grouped list view gives each group's header row, then its rows.</summary>
        private static IEnumerable<(object Item, Element View, bool Header)> Rows(Element list)
        {
            var rows = new List<(object Item, Element View, bool Header)>();
            switch (list)
            {
                case ListView listView when listView.IsGroupingEnabled:
                    var groups = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                    for (int i = 0; i < groups.Count; i++)
                    {
                        var group = groups.GetGroup(i);
                        rows.Add((group.HeaderContent?.BindingContext, group.HeaderContent, true));
                        rows.AddRange(group.Select(cell => (cell.BindingContext, (Element)cell, false)));
                    }
                    break;
                case ListView listView:
                    rows.AddRange(((ITemplatedItemsView<Cell>)listView).TemplatedItems.Select(cell => (cell.BindingContext, (Element)cell, false)));
                    break;
                case ItemsView items:
                    var views = made.GetOrCreateValue(items);
                    List<object> source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    lock (views)
                    {
                        foreach (var gone in views.Where(entry => !source.Contains(entry.Key)).ToList())
                        {
                            views.Remove(gone.Key);
                            if (gone.Value != null)
                                items.RemoveLogicalChild(gone.Value);
                        }
                        foreach (object item in source)
                        {
                            if (!views.TryGetValue(item, out Element view))
                                views[item] = view = Make(items, item);
                            rows.Add((item, view, false));
                        }
                    }
                    break;
            }
            return rows.Where(row => row.View == null || !Hidden(row.View));
        }

        /// <summary>Makes the row of an item as the platform does: the template's content bound to the item, a child of the list.</summary>
        private static Element Make(ItemsView items, object item)
        {
            DataTemplate template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
            if (!(template?.CreateContent() is View view))
                return null;
            view.BindingContext = item;
            items.AddLogicalChild(view);
            return view;
        }

        /// <summary>Gets the title of a row: the item's Title, Name, Text or Instance when it has one, else the row's first text, else the item as text.</summary>
        private static string Title(object item, Element view) =>
            new[] { "Title", "Name", "Text", "Instance" }.Select(name => item?.GetType().GetProperty(name)?.GetValue(item) as string).FirstOrDefault(text => text != null)
            ?? (view == null ? null : Captions(view).FirstOrDefault())
            ?? item?.ToString();

        private static IEnumerable<string> Captions(Element view) => new[] { view }.Concat(ShownIn(view)).Select(Caption).Where(text => !string.IsNullOrEmpty(text));

        /// <summary>The line of a row: its title, then the texts and values it shows.</summary>
        private static string RowText(object item, Element view)
        {
            string title = Title(item, view);
            string quoted = Quote(title);
            IEnumerable<string> texts = view == null ? Enumerable.Empty<string>() : new[] { view }.Concat(ShownIn(view)).Select(Text)
                .Select(text => quoted != null && text?.StartsWith(quoted + " ") == true ? text.Substring(quoted.Length + 1) : text)
                .Where(text => text != null && text != quoted);
            return string.Join(" ", new[] { title }.Concat(texts));
        }

        /// <summary>Finds a row of the lists on screen: the <paramref name="key"/>-th one (from 1), else the first whose title or a text is <paramref name="key"/>.</summary>
        private static (Element List, object Item, Element View) FindRow(string key, IEnumerable<Element> lists)
        {
            var rows = Rows(lists).ToList();
            return int.TryParse(key, out int number) && number >= 1 && number <= rows.Count ? rows[number - 1]
                : Rows(lists, key).FirstOrDefault() is var found && found.List != null ? found
                : throw new ArgumentException("no row '" + key + "'");
        }

        private static IEnumerable<(Element List, object Item, Element View)> Rows(IEnumerable<Element> lists) =>
            lists.SelectMany(list => Rows(list).Where(row => !row.Header).Select(row => (list, row.Item, row.View))).ToList();

        /// <summary>Gets the rows of the lists whose title is <paramref name="key"/>, then those showing <paramref name="key"/>.</summary>
        private static IEnumerable<(Element List, object Item, Element View)> Rows(IEnumerable<Element> lists, string key)
        {
            var rows = Rows(lists);
            return rows.Where(row => string.Equals(Title(row.Item, row.View), key, StringComparison.OrdinalIgnoreCase))
                .Concat(rows.Where(row => row.View != null && Captions(row.View).Contains(key, StringComparer.OrdinalIgnoreCase)));
        }

        /// <summary>Taps a row: a list view tells its row tapped; a row that answers a tap is tapped; else the item is selected.</summary>
        private static void TapRow(Element list, object item, Element view)
        {
            switch (list)
            {
                case ListView listView when listView.IsGroupingEnabled:
                    var (group, index) = ((ITemplatedItemsView<Cell>)listView).TemplatedItems.GetGroupAndIndexOfItem(item);
                    listView.NotifyRowTapped(group, index, (Cell)view);
                    return;
                case ListView listView:
                    listView.NotifyRowTapped(((ITemplatedItemsView<Cell>)listView).TemplatedItems.GetGlobalIndexOfItem(item), (Cell)view);
                    return;
                case SelectableItemsView items when view is View row && row.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap:
                    tap.SendTapped(row);
                    return;
                case SelectableItemsView items when items.SelectionMode != SelectionMode.None:
                    items.SelectedItem = item;
                    return;
            }
            throw new ArgumentException("the row cannot be tapped");
        }

        #endregion

        #region Finding

        /// <summary>Gets the children shown of an element: a list's rows, else its logical children, but the hidden ones.</summary>
        private static IEnumerable<Element> Children(Element element) =>
            (element is ItemsView || element is ListView ? Rows(element).Select(row => row.View).Where(view => view != null) : ((IElementController)element).LogicalChildren.ToList())
            .Where(child => !Hidden(child));

        /// <summary>Gets whether an element is hidden: not visible, or in a grid column or row of no size.</summary>
        private static bool Hidden(Element element) =>
            element is VisualElement visual && !visual.IsVisible
            || element.Parent is Grid grid && (NoSize(grid.ColumnDefinitions.Select(c => c.Width).ToList(), Grid.GetColumn(element))
                || NoSize(grid.RowDefinitions.Select(r => r.Height).ToList(), Grid.GetRow(element)));

        private static bool NoSize(List<GridLength> lengths, int index) => index < lengths.Count && lengths[index].IsAbsolute && lengths[index].Value == 0;

        /// <summary>Gets the elements shown in an element, each before its children.</summary>
        private static IEnumerable<Element> ShownIn(Element element) => Children(element).SelectMany(child => new[] { child }.Concat(ShownIn(child)));

        /// <summary>Gets every element in an element, shown or not, each before its children.</summary>
        internal static IEnumerable<Element> All(Element element) =>
            ((IElementController)element).LogicalChildren.ToList().SelectMany(child => new[] { child }.Concat(All(child)));

        private static List<Element> OnTop => Pages.Reverse().SelectMany(ShownIn).ToList();

        private static bool Is(Element element, string type)
        {
            for (Type t = element.GetType(); t != null; t = t.BaseType)
                if (t.Name == type)
                    return true;
            return false;
        }

        /// <summary>Finds an element: by x:Name, else by its text (an entry by its placeholder), else by its type (or the
        /// type it is made from), the first one of the popup on top; TYPE:N is the N-th of that type.</summary>
        private static Element Find(string key, List<Element> among)
        {
            Match position = Regex.Match(key, @"^(\w+):(\d+)$");
            return among.FirstOrDefault(e => e.StyleId == key)
                ?? among.FirstOrDefault(e => string.Equals(Caption(e), key, StringComparison.OrdinalIgnoreCase))
                ?? among.FirstOrDefault(e => Is(e, key))
                ?? (position.Success ? among.Where(e => Is(e, position.Groups[1].Value)).ElementAtOrDefault(int.Parse(position.Groups[2].Value) - 1) : null)
                ?? throw new ArgumentException("nothing named or showing '" + key + "'");
        }

        #endregion

        #region Commands

        /// <summary>Splits a command line into at most <paramref name="count"/> words: a word in double quotes may hold
        /// spaces, and the last word is the rest of the line.</summary>
        private static List<string> Words(string line, int count)
        {
            var words = new List<string>();
            string rest = line.Trim();
            while (rest.Length > 0)
            {
                Match word = words.Count == count - 1 ? Match.Empty : Regex.Match(rest, "^\"([^\"]*)\"(\\s+|$)|^(\\S+)(\\s+|$)");
                if (!word.Success)
                {
                    words.Add(rest.Length > 1 && rest[0] == '"' && rest[rest.Length - 1] == '"' ? rest.Substring(1, rest.Length - 2) : rest);
                    break;
                }
                words.Add(word.Groups[1].Success ? word.Groups[1].Value : word.Groups[3].Value);
                rest = rest.Substring(word.Length);
            }
            return words;
        }

        /// <summary>Runs a command; false when it is quit.</summary>
        public static bool Command(string line)
        {
            List<string> words = Words(line, 3);
            string rest = Words(line, 2).ElementAtOrDefault(1) ?? string.Empty;
            string second = words.ElementAtOrDefault(2) ?? string.Empty;
            Page top = Pages.LastOrDefault();
            switch (words.FirstOrDefault())
            {
                case null:
                    return true;
                case "quit":
                    return false;
                case "show":
                    Print(true);
                    return true;
                case "tap":
                    if (!Phone.PickFromMenu(rest))
                        Tap(rest, top);
                    break;
                case "type":
                    Type(Find(words[1], OnTop), second);
                    break;
                case "pick":
                    Element list = Find(words[1], OnTop);
                    if (list is Picker picker)
                        picker.SelectedIndex = picker.Items.IndexOf(second) is int index && index >= 0 ? index : throw new ArgumentException("no item '" + second + "'");
                    else if (list is ItemsView || list is ListView)
                        TapRow(FindRow(second, new[] { list }));
                    else
                        throw new ArgumentException("nothing to pick from in " + list.GetType().Name);
                    break;
                case "row":
                    // a title with spaces needs no quotes when no element of the row is named
                    var lists = OnTop.Where(e => e is ItemsView || e is ListView).ToList();
                    var whole = words.Count > 2 ? Rows(lists, rest).FirstOrDefault() : default;
                    var row = whole.List != null ? whole : FindRow(words[1], lists);
                    if (whole.List != null || words.Count < 3)
                        TapRow(row);
                    else if (row.View == null)
                        throw new ArgumentException("the row shows nothing to tap");
                    else
                        Tap(Find(second, new[] { row.View }.Concat(ShownIn(row.View)).ToList()));
                    break;
                case "back":
                    if (Phone.PickFromMenu(null))
                        break;
                    Page main = Application.Current.MainPage;
                    Page shown = main.Navigation.ModalStack.LastOrDefault() ?? main;
                    if (!shown.SendBackButtonPressed())
                    {
                        if (shown == main)
                            return false;
                        main.Navigation.PopModalAsync();
                    }
                    break;
                case "nfc":
                    if (rest == "off")
                        Phone.TakeTagAway();
                    else if (rest == "enable" || rest == "disable")
                        NfcAdapter.SetEnabled(rest == "enable");
                    else
                        Phone.HoldTag(new Tag(words[1], words.Count > 2 ? System.Text.Encoding.UTF8.GetBytes(second) : null));
                    break;
                case "notification":
                    Phone.TapNotification(int.Parse(rest));
                    break;
                case "result":
                    Phone.DeliverResult(rest == "cancel" ? null : rest);
                    break;
                case "online":
                    Phone.Online = rest != "off";
                    break;
                case "menu":
                    // the finger on the menu button of the title bar: the side menu opens or closes
                    if (Application.Current.MainPage is FlyoutPage flyout)
                        flyout.IsPresented = !flyout.IsPresented;
                    break;
                default:
                    throw new ArgumentException("unknown command '" + words[0] + "'");
            }
            Print();
            return true;
        }

        private static void TapRow((Element List, object Item, Element View) row) => TapRow(row.List, row.Item, row.View);

        private static void Tap(string key, Page top)
        {
            ToolbarItem item = top?.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase));
            if (item != null)
                ((IMenuItemController)item).Activate();
            else
                Tap(Find(key, OnTop));
        }

        private static void Tap(Element element)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
                throw new ArgumentException("'" + (Caption(element) ?? element.GetType().Name) + "' is disabled");
            switch (element)
            {
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return;
                case Switch toggle:
                    toggle.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    return;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return;
            }
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                    return;
                }
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    TapRow(list, cell.BindingContext, cell);
                    return;
                }
            }
            throw new ArgumentException("'" + (Caption(element) ?? element.GetType().Name) + "' cannot be tapped");
        }

        /// <summary>Types into a field: the text of an entry or editor, the date of a date picker, the time of a time picker.</summary>
        private static void Type(Element element, string text)
        {
            switch (element)
            {
                case DatePicker date:
                    date.Date = DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime day) ? day.Date : throw new ArgumentException("not a date: '" + text + "'");
                    return;
                case TimePicker time:
                    time.Time = TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out TimeSpan span) ? span : throw new ArgumentException("not a time: '" + text + "'");
                    return;
                case InputView input:
                    input.Text = text;
                    (input as Entry)?.SendCompleted();
                    return;
            }
            throw new ArgumentException("cannot type into " + element.GetType().Name);
        }

        #endregion
    }
}
