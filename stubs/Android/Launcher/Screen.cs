// Stands in for the phone's screen and the user's finger: the page on screen and the popups on it as
// text lines (element type, x:Name, text or value, list items), and the commands that act on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Nfc;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    /// <summary>The screen.</summary>
    public static class Screen
    {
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

        private static string shown;

        /// <summary>Writes the pages on screen when they changed since last written (or when <paramref name="always"/>).</summary>
        public static void Print(bool always = false)
        {
            var lines = new List<string>();
            foreach (Page page in Pages)
            {
                lines.Add("== " + page.GetType().Name + Name(page) + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
                foreach (ToolbarItem item in page.ToolbarItems)
                    lines.Add("  ToolbarItem \"" + item.Text + "\"");
                Print(page, 1, lines);
            }
            string text = string.Join(Environment.NewLine, lines);
            if (always || text != shown)
                Phone.Show(text);
            shown = text;
        }

        private static void Print(Element element, int depth, List<string> lines)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                string text = Text(child);
                bool named = text != null || child.StyleId != null;
                if (named)
                    lines.Add(new string(' ', depth * 2) + child.GetType().Name + Name(child) + (text == null ? "" : " " + text));
                if (Items(child) is IEnumerable items)
                    foreach (object item in items)
                        lines.Add(new string(' ', depth * 2 + 2) + "- " + ItemText(item));
                Print(child, named ? depth + 1 : depth, lines);
            }
        }

        private static string Name(Element element) => element.StyleId == null ? "" : " #" + element.StyleId;

        private static string Text(Element element) => element switch
        {
            Label label => Quote(label.Text ?? label.FormattedText?.ToString()),
            Button button => "[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)"),
            Entry entry => "[" + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text) + "]" + (string.IsNullOrEmpty(entry.Text) ? " " + Quote(entry.Placeholder) : ""),
            Editor editor => "[" + editor.Text + "]",
            Switch toggle => toggle.IsToggled ? "(on)" : "(off)",
            CheckBox check => check.IsChecked ? "[x]" : "[ ]",
            Picker picker => "<" + picker.SelectedItem + "> " + Quote(picker.Title),
            DatePicker date => "<" + date.Date.ToShortDateString() + ">",
            TimePicker time => "<" + time.Time + ">",
            ProgressBar progress => (int)(progress.Progress * 100) + "%",
            ActivityIndicator busy => busy.IsRunning ? "(busy)" : null,
            Image image when image.Source is FileImageSource file => "(" + file.File + ")",
            _ => null,
        };

        /// <summary>Text of a list item: its Title, Name, Text or Instance when it has one, else the item as text.</summary>
        private static string ItemText(object item) =>
            new[] { "Title", "Name", "Text", "Instance" }.Select(name => item?.GetType().GetProperty(name)?.GetValue(item) as string).FirstOrDefault(text => text != null) ?? item?.ToString();

        private static string Quote(string text) => string.IsNullOrEmpty(text) ? null : "\"" + text + "\"";

        private static IEnumerable Items(Element element) => element switch
        {
            ListView list => list.ItemsSource,
            ItemsView items => items.ItemsSource,
            Picker picker => picker.Items,
            _ => null,
        };

        private static IEnumerable<Element> All(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(All(child)));

        private static IEnumerable<Element> OnTop => Pages.Reverse().SelectMany(page => All(page)).Where(e => !(e is VisualElement v) || v.IsVisible);

        private static Element Find(string key) =>
            OnTop.FirstOrDefault(e => e.StyleId == key)
            ?? OnTop.FirstOrDefault(e => string.Equals(Text(e)?.Trim('"', '[', ']'), key, StringComparison.OrdinalIgnoreCase))
            ?? OnTop.FirstOrDefault(e => e.GetType().Name == key)
            ?? throw new ArgumentException("nothing named or showing '" + key + "'");

        /// <summary>Runs a command; false when it is quit.</summary>
        public static bool Command(string line)
        {
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Length > words[0].Length ? line.Substring(words[0].Length).Trim() : string.Empty;
            Page top = Pages.LastOrDefault();
            switch (words[0])
            {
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
                    var entry = (InputView)Find(words[1]);
                    entry.Text = words.Length > 2 ? words[2] : string.Empty;
                    (entry as Entry)?.SendCompleted();
                    break;
                case "pick":
                    Pick(Find(words[1]), words.Length > 2 ? words[2] : string.Empty);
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
                    Phone.HoldTag(new Tag(words[1], words.Length > 2 ? System.Text.Encoding.UTF8.GetBytes(words[2]) : null));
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

        private static void Tap(string key, Page top)
        {
            ToolbarItem item = top?.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            Element element = Find(key);
            switch (element)
            {
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return;
            }
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                    return;
                }
            }
            throw new ArgumentException("'" + key + "' cannot be tapped");
        }

        private static void Pick(Element element, string text)
        {
            switch (element)
            {
                case Picker picker:
                    picker.SelectedIndex = picker.Items.IndexOf(text);
                    return;
                case ListView list:
                    int index = IndexOf(list.ItemsSource, text);
                    list.NotifyRowTapped(index, null);
                    return;
                case SelectableItemsView items when items.SelectionMode == SelectionMode.None && items.ItemTemplate != null:
                    // a list whose rows answer a tap: the row is made from its template and tapped
                    object row = items.ItemsSource.Cast<object>().ElementAt(IndexOf(items.ItemsSource, text));
                    var view = (View)items.ItemTemplate.CreateContent();
                    view.BindingContext = row;
                    view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
                    return;
                case SelectableItemsView items:
                    items.SelectedItem = items.ItemsSource.Cast<object>().ElementAt(IndexOf(items.ItemsSource, text));
                    return;
            }
            throw new ArgumentException("nothing to pick from in " + element.GetType().Name);
        }

        private static int IndexOf(IEnumerable items, string text)
        {
            int index = items.Cast<object>().Select(ItemText).ToList().FindIndex(s => string.Equals(s, text, StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? index : int.TryParse(text, out index) ? index : throw new ArgumentException("no item '" + text + "'");
        }
    }
}
