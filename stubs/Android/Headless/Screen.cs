// Stand-in for the phone's display: what the page on top shows, as lines of text, one per element
// a user can read or touch, with the element's x:Name where it has one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Headless
{
    /// <summary>One thing on the screen.</summary>
    public sealed class ScreenItem
    {
        public Element Element { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public int Depth { get; set; }
        /// <summary>For a tab: its tabbed page.</summary>
        public Element Owner { get; set; }
        /// <summary>False for items shown together on one line (tabs, toolbar items).</summary>
        public bool OwnLine { get; set; } = true;

        public override string ToString() => Kind == "page" ? "== " + Name + (string.IsNullOrEmpty(Text) ? "" : ": " + Text) + " ==" :
            new string(' ', Depth * 2) + Kind + (Name == null ? "" : " " + Name) + (string.IsNullOrEmpty(Text) ? "" : ": " + Text);
    }

    /// <summary>A stand-in view the screen shows as one line of text (a map: its pins).</summary>
    public interface IShownAsText
    {
        string ScreenText { get; }
    }

    public sealed class Screen
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> Fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        static readonly Assembly Forms = typeof(Element).Assembly;

        readonly Dictionary<Element, string> names = new Dictionary<Element, string>(ReferenceComparer.Instance);

        public List<ScreenItem> Items { get; } = new List<ScreenItem>();

        public Screen(Renderer renderer)
        {
            var pages = renderer.ShownPages().ToList();
            if (pages.Count == 0)
                return;
            foreach (var page in pages)
                AddNames(page);
            var top = pages[pages.Count - 1];
            Add(top, "page", top.GetType().Name + (top.IsBusy ? " (busy)" : ""), top.Title, 0);
            foreach (var tabs in pages.OfType<MultiPage<Page>>())
            {
                Add(null, "tabs", null, string.Join(" ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + p.Title + "]" : p.Title)), 0);
                foreach (var tab in tabs.Children)
                    Items.Add(new ScreenItem { Element = tab, Kind = "tab", Text = tab.Title, Owner = tabs, OwnLine = false });
            }
            var toolbar = pages.SelectMany(p => p.ToolbarItems).ToList();
            if (toolbar.Count > 0)
            {
                Add(null, "toolbar", null, string.Join(" | ", toolbar.Select(t => Describe(t))), 0);
                foreach (var item in toolbar)
                    Items.Add(new ScreenItem { Element = item, Kind = "toolbaritem", Name = NameOf(item), Text = Describe(item), OwnLine = false });
            }
            if (top is ContentPage content && content.Content != null)
                Walk(content.Content, 0);
            foreach (var dialog in renderer.Dialogs)
                Items.Add(new ScreenItem { Kind = dialog.Kind, Name = "\"" + dialog.Title + "\"", Text = dialog.Text });
        }

        public override string ToString() => string.Join(Environment.NewLine, Items.Where(i => i.OwnLine));

        ScreenItem Add(Element element, string kind, string name, string text, int depth)
        {
            var item = new ScreenItem { Element = element, Kind = kind, Name = name, Text = text, Depth = depth };
            Items.Add(item);
            return item;
        }

        void Walk(Element element, int depth)
        {
            // Only IsVisible and Opacity hide an element here; size, clipping and scrolling do
            // not. Content a phone would show only after scrolling, or would clip away, is listed
            // like the rest.
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
                return;
            if (element.GetType().Assembly != Forms)
                AddNames(element);
            var name = NameOf(element);
            var tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.NumberOfTapsRequired == 1);
            var tap = tappable ? " (tap)" : "";
            switch (element)
            {
                case ListView list:
                    WalkList(list, name, depth);
                    return;
                case Label label:
                    // HTML text has its <p> tags dropped with no line break in their place,
                    // whereas Android's Html.fromHtml starts a new paragraph at each of them.
                    var text = label.FormattedText?.ToString() ?? (label.TextType == TextType.Html ? Html(label.Text) : label.Text);
                    if (!string.IsNullOrEmpty(text) || name != null)
                        Add(label, "label" + tap, name, text, depth);
                    foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
                        Add(span, "span (tap)", NameOf(span), span.Text, depth + 1).Owner = label;
                    return;
                case Button button:
                    Add(button, "button", name, button.Text ?? Describe(button.ImageSource), depth);
                    return;
                case ImageButton button:
                    Add(button, "imagebutton", name, Describe(button.Source), depth);
                    return;
                case Entry entry:
                    Add(entry, "entry", name, Quote(entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text) + Hint(entry.Placeholder), depth);
                    return;
                case Editor editor:
                    Add(editor, "editor", name, Quote(editor.Text) + Hint(editor.Placeholder), depth);
                    return;
                case SearchBar search:
                    Add(search, "search", name, Quote(search.Text) + Hint(search.Placeholder), depth);
                    return;
                case Switch toggle:
                    Add(toggle, "switch", name, toggle.IsToggled ? "on" : "off", depth);
                    return;
                case Picker picker:
                    Add(picker, "picker", name, (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(" + picker.Title + ")")
                        + " [" + string.Join("|", picker.Items) + "]", depth);
                    return;
                case DatePicker date:
                    Add(date, "date", name, date.Date.ToString(date.Format), depth);
                    return;
                case TimePicker time:
                    Add(time, "time", name, DateTime.Today.Add(time.Time).ToString(time.Format), depth);
                    return;
                case WebView web:
                    // Only the URL is shown, or "(page)" for any other source; the page the web
                    // view would load and draw is never read.
                    Add(web, "web", name, (web.Source as UrlWebViewSource)?.Url ?? "(page)", depth);
                    return;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                        Add(spinner, "loading", name, null, depth);
                    return;
                case IShownAsText shown:
                    Add(element, element.GetType().Name.ToLowerInvariant(), name, shown.ScreenText, depth);
                    return;
                case Image image:
                    // Icons show only where they take a touch or have a name; a picture from the web or a file shows always.
                    if (tappable || name != null || image.Source is UriImageSource || image.Source is StreamImageSource)
                        Add(image, "image" + tap, name, Describe(image.Source), depth);
                    return;
                case View player when player.GetType().Assembly != Forms && player.GetType().GetProperty("Source")?.PropertyType == typeof(string):
                    // An outside package's video player: the source it plays.
                    Add(player, "video" + tap, name, (string)player.GetType().GetProperty("Source").GetValue(player), depth);
                    return;
            }
            var children = ((IElementController)element).LogicalChildren;
            if (tappable)
            {
                Add(element, children.Count == 0 ? element.GetType().Name.ToLowerInvariant() + " (tap)" : "tap", name, null, depth);
                depth++;
            }
            foreach (var child in children.ToList())
                Walk(child, depth);
        }

        void WalkList(ListView list, string name, int depth)
        {
            ITemplatedItemsList<Cell> rows = list.TemplatedItems;
            Add(list, "list", name, (list.IsRefreshing ? "(refreshing) " : "") + (list.IsGroupingEnabled ? rows.Count + " groups" : rows.Count + " rows"), depth);
            var controller = (IListViewController)list;
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, depth + 1);
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    Add(group.HeaderContent, "group " + g, null, (group.HeaderContent as TextCell)?.Text, depth + 1);
                    if (group.HeaderContent is ViewCell header)
                        Walk(header.View, depth + 2);
                    for (var r = 0; r < group.Count; r++)
                        WalkRow(group[r], g + "." + r, depth + 2);
                }
            }
            else
            {
                // Every row is listed, not only those a phone's list would have scrolled into
                // view.
                for (var r = 0; r < rows.Count; r++)
                    WalkRow(rows[r], r.ToString(), depth + 1);
            }
            if (controller.FooterElement != null)
                Walk(controller.FooterElement, depth + 1);
        }

        void WalkRow(Cell cell, string label, int depth)
        {
            var item = Add(cell, "row " + label, null, null, depth);
            // A long press shows the row's context actions.
            foreach (var action in cell.ContextActions)
                Add(action, "menuitem", NameOf(action), action.Text, depth + 1);
            switch (cell)
            {
                case ViewCell view:
                    if (view.View != null)
                        Walk(view.View, depth + 1);
                    break;
                case TextCell text:
                    item.Text = text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail);
                    break;
            }
        }

        string NameOf(Element element) =>
            names.TryGetValue(element, out var name) ? name : element.StyleId ?? element.AutomationId;

        // The x:Name fields a XAML page or view declares.
        void AddNames(object owner)
        {
            var fields = Fields.GetOrAdd(owner.GetType(), type =>
            {
                var list = new List<FieldInfo>();
                for (; type != null && type.Assembly != Forms && type != typeof(object); type = type.BaseType)
                    list.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => typeof(Element).IsAssignableFrom(f.FieldType) && !f.Name.Contains("<")));
                return list.ToArray();
            });
            foreach (var field in fields)
            {
                if (field.GetValue(owner) is Element element && !names.ContainsKey(element))
                    names[element] = field.Name;
            }
        }

        // An HTML label shows as Android draws it: line breaks kept, tags dropped, entities decoded.
        static string Html(string html) => html == null ? null :
            WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));

        static string Quote(string text) => "\"" + (text ?? "") + "\"";

        static string Hint(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : " (" + placeholder + ")";

        static string Describe(ToolbarItem item) => !string.IsNullOrEmpty(item.Text) ? item.Text : Describe(item.IconImageSource);

        internal static string Describe(ImageSource source) =>
            source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source == null ? null : "(image)";

        sealed class ReferenceComparer : IEqualityComparer<Element>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(Element x, Element y) => ReferenceEquals(x, y);
            public int GetHashCode(Element obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
