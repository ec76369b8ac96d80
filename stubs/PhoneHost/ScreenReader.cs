// Stand-in for the phone's screen: reads the shown page (through navigation, tabs, flyouts) and its
// visible views into text lines, and remembers for each line what a tap, typing or a pick would hit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BottomBar.XamarinForms;
using Xamarin.Forms;

namespace PhoneHost
{
    /// <summary>
    /// Builds the printed screen as a flat list of Nodes. Pages are unwrapped through navigation,
    /// tab, flyout and carousel containers, and their views are read depth-first. Interactive views
    /// inside list rows are kept as hidden nodes after their row, so commands can still reach them
    /// by name.
    /// </summary>
    public enum NodeKind { Title, Text, Button, Input, Switch, Picker, Row, Tab, Toolbar }

    /// <summary>One line of the screen, and what it stands for.</summary>
    public sealed class Node
    {
        public NodeKind Kind { get; set; }
        public string Line { get; set; }
        public Element Element { get; set; }

        /// <summary>The texts a command may name it by (text, placeholder, label before it, #x:Name).</summary>
        public List<string> Names { get; } = new List<string>();

        /// <summary>What a tap does; null when it does not react to taps.</summary>
        public Action Tap { get; set; }

        /// <summary>Tab bar, toolbar and menu: looked at after the page's own views.</summary>
        public bool Chrome { get; set; }

        /// <summary>Not printed (views inside list rows: the row is printed).</summary>
        public bool Hidden { get; set; }
    }

    sealed class ScreenReader
    {
        // Views made for CollectionView items, kept so taps reach the same views the screen showed.
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        readonly Action<VisualElement> seen;
        string label;

        public ScreenReader(Action<VisualElement> seen) => this.seen = seen;

        public List<Node> Nodes { get; } = new List<Node>();

        Node Add(NodeKind kind, string line, Element element, params string[] names)
        {
            var node = new Node { Kind = kind, Line = line, Element = element };
            node.Names.AddRange(names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));
            if (!string.IsNullOrEmpty(element?.StyleId))
                node.Names.Add("#" + element.StyleId);
            if (!string.IsNullOrEmpty(element?.AutomationId))
                node.Names.Add("#" + element.AutomationId);
            Nodes.Add(node);
            return node;
        }

        public void ReadPage(Page page, List<ToolbarItem> toolbar = null, bool back = false)
        {
            toolbar = toolbar ?? new List<ToolbarItem>();
            // All toolbar items go into one toolbar line whatever their Order, while Android puts
            // secondary items in an overflow menu.
            toolbar.AddRange(page.ToolbarItems);
            switch (page)
            {
                case NavigationPage nav when nav.CurrentPage != null:
                    ReadPage(nav.CurrentPage, toolbar, nav.StackDepth > 1);
                    return;
                case TabbedPage tabs:
                    ReadTabs(tabs);
                    if (tabs.CurrentPage != null)
                        ReadPage(tabs.CurrentPage, toolbar, back);
                    return;
                case FlyoutPage flyout:
                    var menu = Add(NodeKind.Toolbar, flyout.IsPresented ? "[menu] (open)" : "[menu]", flyout, "menu");
                    menu.Chrome = true;
                    menu.Tap = () => flyout.IsPresented = !flyout.IsPresented;
                    var shown = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                    if (shown != null)
                        ReadPage(shown, toolbar, back);
                    return;
                case CarouselPage carousel when carousel.CurrentPage != null:
                    ReadPage(carousel.CurrentPage, toolbar, back);
                    return;
            }
            var title = string.IsNullOrEmpty(page.Title) ? page.GetType().Name : $"{page.Title} ({page.GetType().Name})";
            Nodes.Insert(0, new Node { Kind = NodeKind.Title, Line = $"== {(back ? "< " : "")}{title} ==", Element = page });
            var items = toolbar;
            if (items.Count > 0)
            {
                Nodes.Insert(1, new Node { Kind = NodeKind.Toolbar, Line = "toolbar: " + string.Join(" ", items.Select(t => $"[{Caption(t)}]")), Element = page });
                foreach (var item in items)
                {
                    var node = Add(NodeKind.Toolbar, null, item, Caption(item));
                    node.Hidden = node.Chrome = true;
                    node.Tap = () => Enabled(item.IsEnabled, Caption(item), ((IMenuItemController)item).Activate);
                }
            }
            if (NavigationPage.GetTitleView(page) is View titleView)
                ReadView(titleView);
            foreach (var child in page.LogicalChildren)
                ReadView(child);
        }

        void ReadTabs(TabbedPage tabs)
        {
            var line = new List<string>();
            foreach (var child in tabs.Children)
            {
                var badge = child.GetBadgeCount();
                var name = child.Title + (badge > 0 ? $" ({badge})" : "");
                line.Add(child == tabs.CurrentPage ? $"[*{name}]" : $"[{name}]");
                var node = Add(NodeKind.Tab, null, child, child.Title);
                node.Hidden = node.Chrome = true;
                node.Tap = () => tabs.CurrentPage = child;
            }
            var bar = new Node { Kind = NodeKind.Tab, Line = "tabs: " + string.Join(" ", line), Element = tabs };
            Nodes.Add(bar);
        }

        public void ReadView(Element element)
        {
            if (element == null || element is VisualElement v && !v.IsVisible)
                return;
            if (element is VisualElement visual)
                seen(visual);
            var start = Nodes.Count;
            switch (element)
            {
                case Label l:
                    ReadLabel(l);
                    break;
                case Button b:
                    var caption = !string.IsNullOrEmpty(b.Text) ? b.Text : !string.IsNullOrEmpty(b.StyleId) ? "#" + b.StyleId : b.ImageSource != null ? Source(b.ImageSource) : "button";
                    var button = Add(NodeKind.Button, $"[{caption}]" + (b.IsEnabled ? "" : " (disabled)"), b, string.IsNullOrEmpty(b.Text) ? TakeLabel() : b.Text, Source(b.ImageSource));
                    button.Tap = () => Enabled(b.IsEnabled, caption, () => { b.SendPressed(); b.SendReleased(); b.SendClicked(); });
                    if (caption == "button" && string.IsNullOrEmpty(b.Text)) // a bare button laid over its siblings takes the taps on their texts
                        button.Names.AddRange(Nodes.Where(n => n != button && n.Element?.Parent == b.Parent).SelectMany(n => n.Names).ToList());
                    break;
                case ImageButton ib:
                    var image = Add(NodeKind.Button, $"[image {Source(ib.Source)}]" + (ib.IsEnabled ? "" : " (disabled)"), ib, Source(ib.Source), TakeLabel());
                    image.Tap = () => Enabled(ib.IsEnabled, image.Line, () => { ib.SendPressed(); ib.SendReleased(); ib.SendClicked(); });
                    break;
                case Entry e:
                    Input("entry", e, e.Placeholder, e.IsPassword);
                    break;
                case Editor ed:
                    Input("editor", ed, ed.Placeholder, false);
                    break;
                case SearchBar s:
                    var search = Add(NodeKind.Input, $"search \"{s.Placeholder}\" = {s.Text}", s, s.Placeholder, TakeLabel());
                    search.Tap = () => s.Focus();
                    break;
                case Switch sw:
                    Add(NodeKind.Switch, $"switch = {(sw.IsToggled ? "on" : "off")}", sw, TakeLabel());
                    break;
                case CheckBox cb:
                    Add(NodeKind.Switch, $"checkbox = {(cb.IsChecked ? "checked" : "unchecked")}", cb, TakeLabel());
                    break;
                // Pickers, switches and checkboxes get no Tap here, so a tap on them does nothing,
                // while on a phone it opens the picker's dialog or flips the value.
                case Picker p:
                    var items = p.Items.Count > 0 ? " [" + string.Join(" | ", p.Items) + "]" : "";
                    var selected = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "(none)";
                    Add(NodeKind.Picker, $"picker \"{p.Title}\" = {selected}{items}", p, p.Title, TakeLabel());
                    break;
                case DatePicker d:
                    Add(NodeKind.Picker, $"date = {d.Date.ToString(string.IsNullOrWhiteSpace(d.Format) ? "d" : d.Format)}", d, TakeLabel());
                    break;
                case TimePicker t:
                    Add(NodeKind.Picker, $"time = {DateTime.Today.Add(t.Time).ToString(string.IsNullOrEmpty(t.Format) ? "t" : t.Format)}", t, TakeLabel());
                    break;
                case Stepper st:
                    // Steppers and sliders are only printed, with no tap or drag action, so their
                    // value cannot be changed by touching them here as it can on a phone.
                    Add(NodeKind.Text, $"stepper = {st.Value}", st, TakeLabel());
                    break;
                case Slider sl:
                    Add(NodeKind.Text, $"slider = {sl.Value}", sl, TakeLabel());
                    break;
                case ActivityIndicator ai:
                    if (ai.IsRunning)
                        Add(NodeKind.Text, "(spinner)", ai);
                    break;
                case ProgressBar pb:
                    Add(NodeKind.Text, $"progress = {pb.Progress:P0}", pb);
                    break;
                case Image img:
                    if (Tappable(img))
                        Add(NodeKind.Button, $"[image {Source(img.Source)}]", img, Source(img.Source));
                    break;
                case WebView web:
                    var src = web.Source is UrlWebViewSource url ? url.Url
                        : web.Source is HtmlWebViewSource html ? Shorten(System.Text.RegularExpressions.Regex.Replace(html.Html ?? "", "<[^>]*>", " ")) : "";
                    Add(NodeKind.Text, $"web: {src}", web);
                    break;
                case ListView list:
                    ReadList(list);
                    break;
                case ItemsView items2:
                    ReadItems(items2);
                    break;
                default:
                    foreach (var child in element.LogicalChildren)
                        ReadView(child);
                    break;
            }
            // Only TapGestureRecognizer makes a view tappable; swipe, pan, pinch and drag gestures
            // are never raised by this screen.
            if (element is View view && Tappable(view))
            {
                var first = Nodes.Skip(start).FirstOrDefault(n => !n.Hidden && n.Tap == null && n.Kind == NodeKind.Text)
                    ?? (Nodes.Count > start && Nodes[start].Tap == null ? Nodes[start] : null);
                if (first == null)
                    first = Add(NodeKind.Button, "(tap area)", view);
                else
                    first.Line += " (tap)";
                first.Names.AddRange(Nodes.Skip(start).Where(n => n.Tap == null).SelectMany(n => n.Names).Where(n => !first.Names.Contains(n)).ToList());
                if (!string.IsNullOrEmpty(view.StyleId) && !first.Names.Contains("#" + view.StyleId))
                    first.Names.Add("#" + view.StyleId);
                first.Tap = () => Enabled(view.IsEnabled, first.Line, () => SendTap(view, view.GestureRecognizers));
            }
        }

        void ReadLabel(Label l)
        {
            var text = (l.FormattedText != null ? l.FormattedText.ToString() : l.Text)?.Trim();
            if (string.IsNullOrEmpty(text))
                return;
            Add(NodeKind.Text, text, l, text);
            label = text;
            if (l.FormattedText == null)
                return;
            foreach (var span in l.FormattedText.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
            {
                var node = Add(NodeKind.Text, null, span, span.Text);
                node.Hidden = true;
                node.Tap = () => SendTap(l, span.GestureRecognizers);
            }
        }

        void Input(string kind, InputView input, string placeholder, bool password)
        {
            var text = password ? new string('*', (input.Text ?? "").Length) : input.Text;
            var name = !string.IsNullOrEmpty(placeholder) ? $"\"{placeholder}\"" : !string.IsNullOrEmpty(input.StyleId) ? "#" + input.StyleId : "";
            var node = Add(NodeKind.Input, $"{kind} {name} = {text}{(input.IsFocused ? " (focused)" : "")}{(input.IsEnabled && !input.IsReadOnly ? "" : " (read-only)")}",
                input, placeholder, TakeLabel());
            if (input.IsEnabled) // a disabled entry takes no taps: they reach what lies over it
                node.Tap = () => input.Focus();
        }

        string TakeLabel()
        {
            var taken = label;
            label = null;
            return taken;
        }

        void ReadList(ListView list)
        {
            var templated = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            var count = templated.Count;
            Add(NodeKind.Text, count == 0 ? "list: (empty)" : "list:", list, TakeLabel());
            if (list.Header is View header)
                ReadView(header);
            for (var g = 0; g < count; g++)
            {
                if (list.IsGroupingEnabled)
                {
                    var group = templated.GetGroup(g);
                    Row(list, templated[g], "  # ", null);
                    for (var i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = group[i];
                        Row(list, cell, "  - ", () => list.NotifyRowTapped(gi, ii, cell));
                    }
                }
                else
                {
                    int index = g;
                    var cell = templated[g];
                    Row(list, cell, "  - ", () => list.NotifyRowTapped(0, index, cell));
                }
            }
            if (list.Footer is View footer)
                ReadView(footer);
        }

        void Row(ListView list, Cell cell, string prefix, Action tap)
        {
            var texts = new List<string>();
            var start = Nodes.Count;
            switch (cell)
            {
                case TextCell t:
                    texts.Add(t.Text);
                    texts.Add(t.Detail);
                    break;
                case SwitchCell s:
                    texts.Add($"{s.Text}: {(s.On ? "on" : "off")}");
                    break;
                case EntryCell e:
                    texts.Add($"{e.Label}: {e.Text}");
                    break;
                case ViewCell v when v.View != null:
                    var inner = new ScreenReader(seen);
                    inner.ReadView(v.View);
                    texts.AddRange(inner.Nodes.Where(n => !n.Hidden).Select(n => n.Line));
                    foreach (var n in inner.Nodes.Where(n => n.Tap != null || n.Kind == NodeKind.Input || n.Kind == NodeKind.Switch || n.Kind == NodeKind.Picker))
                    {
                        n.Hidden = true;
                        Nodes.Add(n);
                    }
                    break;
            }
            var text = string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)));
            if (text.Length == 0)
                text = cell.BindingContext?.ToString() ?? "";
            var row = new Node { Kind = NodeKind.Row, Line = prefix + text, Element = cell };
            row.Names.Add(text);
            row.Names.AddRange(texts.Where(t => !string.IsNullOrWhiteSpace(t)));
            if (tap != null)
                row.Tap = () => Enabled(list.IsEnabled && cell.IsEnabled, text, tap);
            // A blank button over the row takes the row's taps.
            row.Tap = Nodes.Skip(start).FirstOrDefault(n => n.Element is Button b && string.IsNullOrEmpty(b.Text) && b.ImageSource == null)?.Tap ?? row.Tap;
            Nodes.Insert(start, row);
        }

        void ReadItems(ItemsView items)
        {
            // Every item in ItemsSource is read and printed, with no scrolling or virtualization,
            // while a phone shows only the items that fit on the screen.
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Add(NodeKind.Text, source.Count == 0 ? "list: (empty)" : "list:", items, TakeLabel());
            var views = ItemViews.GetOrCreateValue(items);
            foreach (var item in source)
            {
                var texts = new List<string>();
                var start = Nodes.Count;
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                if (template != null)
                {
                    if (!views.TryGetValue(item, out var view))
                    {
                        view = template.CreateContent() as View;
                        if (view != null)
                        {
                            view.BindingContext = item;
                            view.Parent = items;
                            views[item] = view;
                        }
                    }
                    var inner = new ScreenReader(seen);
                    inner.ReadView(view);
                    texts.AddRange(inner.Nodes.Where(n => !n.Hidden).Select(n => n.Line));
                    foreach (var n in inner.Nodes.Where(n => n.Tap != null || n.Kind != NodeKind.Text))
                    {
                        n.Hidden = true;
                        Nodes.Add(n);
                    }
                }
                var text = texts.Count > 0 ? string.Join(" | ", texts) : item?.ToString() ?? "";
                var row = new Node { Kind = NodeKind.Row, Line = "  - " + text, Element = items };
                row.Names.Add(text);
                row.Names.AddRange(texts);
                if (items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                    row.Tap = () => Enabled(items.IsEnabled, text, () => selectable.SelectedItem = item);
                Nodes.Insert(start, row);
            }
        }

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>
        /// Every tap recognizer fires on one tap, whatever its NumberOfTapsRequired, so a
        /// double-tap handler runs on a single tap here.
        /// </summary>
        static void SendTap(View view, IEnumerable<IGestureRecognizer> recognizers)
        {
            foreach (var tap in recognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }

        /// <summary>
        /// A tap on a disabled view throws a PhoneException, while a phone just ignores the touch.
        /// </summary>
        static void Enabled(bool enabled, string what, Action action)
        {
            if (!enabled)
                throw new PhoneException($"'{what}' is disabled");
            action();
        }

        static string Caption(ToolbarItem item) => string.IsNullOrEmpty(item.Text) ? Source(item.IconImageSource) : item.Text;

        static string Source(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            null => "",
            _ => source.GetType().Name
        };

        static string Shorten(string text)
        {
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
            return text.Length <= 80 ? text : text.Substring(0, 77) + "...";
        }
    }
}
