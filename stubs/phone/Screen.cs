using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// One numbered thing on the screen that a command can name.
    /// </summary>
    public sealed class Target
    {
        public int Number { get; internal set; }

        /// <summary>
        /// What it is: button, label, entry, picker, item, toolbar, tab, dialog button ...
        /// </summary>
        public string Kind { get; internal set; }

        /// <summary>
        /// The object itself: a view, a cell, a span, a toolbar item, a tab's page, a dialog.
        /// </summary>
        public object Key { get; internal set; }

        /// <summary>
        /// A dialog's button, or an item's index in its list (its group's).
        /// </summary>
        public int Index { get; internal set; } = -1;

        public int Group { get; internal set; } = -1;

        /// <summary>
        /// The list or items view an item belongs to; the label a span belongs to.
        /// </summary>
        public object Owner { get; internal set; }

        /// <summary>
        /// A CollectionView item's data.
        /// </summary>
        public object Item { get; internal set; }

        /// <summary>
        /// The line printed for it (without its number).
        /// </summary>
        public string Text { get; internal set; }

        public bool SameAs(Target other)
        {
            return other != null && ReferenceEquals(Key, other.Key) && Index == other.Index && Group == other.Group;
        }
    }

    /// <summary>
    /// Writes what the phone shows as text: the page (type, title, navigation), its visible
    /// elements numbered, the lists' items made from their templates, then popups, dialogs and the
    /// loading indicator. Runs on the main thread.
    /// </summary>
    internal sealed class ScreenWriter
    {
        private const int MaxListItems = 200;

        private readonly PhoneHost _host;
        private readonly StringBuilder _sb = new StringBuilder();
        private readonly List<Target> _targets = new List<Target>();
        private bool _inert;

        public ScreenWriter(PhoneHost host)
        {
            _host = host;
        }

        public List<Target> Targets => _targets;

        public string Write()
        {
            Dialog dialog = _host.TopDialog;
            _inert = dialog != null;

            if (_host.InBackground)
            {
                _sb.AppendLine("(the app is in the background: any command brings it back)");
            }

            Page root = Xamarin.Forms.Application.Current?.MainPage;
            if (root == null)
            {
                _sb.AppendLine("== (no page) ==");
            }
            else
            {
                IReadOnlyList<Page> modal = root.Navigation.ModalStack;
                int baseIndex = -1;
                for (int i = modal.Count - 1; i >= 0; i--)
                {
                    if (!(modal[i] is PopupPage))
                    {
                        baseIndex = i;
                        break;
                    }
                }
                Page basePage = baseIndex >= 0 ? modal[baseIndex] : root;
                var popups = modal.Skip(baseIndex + 1).ToList();

                if (popups.Count == 0)
                {
                    WritePage(basePage, baseIndex >= 0 ? "modal " : "");
                }
                else
                {
                    _sb.AppendLine($"   (under the popup: {Describe(PhoneHost.LeafOf(basePage))})");
                    for (int i = 0; i < popups.Count - 1; i++)
                    {
                        _sb.AppendLine($"   (under the popup: {Describe(popups[i])})");
                    }
                    WritePage(popups[popups.Count - 1], "popup ");
                }
            }

            string loading = NavigationViewModel.LoadingMessage;
            if (loading != null)
            {
                _sb.AppendLine($"-- loading: \"{loading}\" --");
            }

            foreach (Dialog shown in _host.Dialogs.Where(d => d != dialog))
            {
                _sb.AppendLine($"   (under it: {shown.Kind} \"{shown.Title}\")");
            }
            if (dialog != null)
            {
                WriteDialog(dialog);
            }
            return _sb.ToString();
        }

        private void WriteDialog(Dialog dialog)
        {
            _inert = false;
            _sb.AppendLine(dialog.Title != null ? $"-- {dialog.Kind}: \"{dialog.Title}\" --" : $"-- {dialog.Kind} --");
            foreach (string line in dialog.Lines)
            {
                _sb.AppendLine("   " + line);
            }
            IReadOnlyList<string> buttons = dialog.Buttons;
            for (int i = 0; i < buttons.Count; i++)
            {
                Line(1, new Target { Kind = "dialog button", Key = dialog, Index = i }, $"[{buttons[i]}]");
            }
            if (dialog.Hint != null)
            {
                _sb.AppendLine("   " + dialog.Hint);
            }
        }

        private static string Describe(Page page)
        {
            string title = string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"";
            return page.GetType().Name + title;
        }

        private void WritePage(Page page, string prefix)
        {
            var notes = new List<string>();
            var tabs = new List<TabbedPage>();
            Page leaf = page;
            while (true)
            {
                if (leaf is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    IReadOnlyList<Page> stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                    {
                        notes.Add($"back: {stack[stack.Count - 2].GetType().Name}");
                    }
                    leaf = navigation.CurrentPage;
                }
                else if (leaf is FlyoutPage flyout && flyout.Detail != null)
                {
                    if (flyout.IsPresented)
                    {
                        notes.Add($"side menu open over {PhoneHost.LeafOf(flyout.Detail).GetType().Name}");
                        leaf = flyout.Flyout;
                    }
                    else
                    {
                        notes.Add("side menu: \"menu\"");
                        leaf = flyout.Detail;
                    }
                }
                else if (leaf is TabbedPage tabbed && tabbed.CurrentPage != null)
                {
                    tabs.Add(tabbed);
                    leaf = tabbed.CurrentPage;
                }
                else if (leaf is MultiPage<ContentPage> carousel && carousel.CurrentPage != null)
                {
                    leaf = carousel.CurrentPage;
                }
                else
                {
                    break;
                }
            }
            if (leaf.IsBusy)
            {
                notes.Add("busy");
            }

            string note = notes.Count > 0 ? " (" + string.Join("; ", notes) + ")" : "";
            _sb.AppendLine($"== {prefix}{Describe(leaf)}{note} ==");

            foreach (TabbedPage tabbed in tabs)
            {
                foreach (Page child in tabbed.Children)
                {
                    string selected = child == tabbed.CurrentPage ? " (selected)" : "";
                    Line(0, new Target { Kind = "tab", Key = child, Owner = tabbed }, $"tab \"{child.Title}\"{selected}");
                }
            }

            foreach (ToolbarItem item in leaf.ToolbarItems)
            {
                string text = !string.IsNullOrEmpty(item.Text) ? item.Text : ImageName(item.IconImageSource);
                Line(0, new Target { Kind = "toolbar", Key = item }, $"toolbar \"{text}\"{(item.IsEnabled ? "" : " (disabled)")}");
            }

            switch (leaf)
            {
                case ContentPage content:
                    if (content.Content != null)
                    {
                        Walk(content.Content, 0);
                    }
                    break;
                case TemplatedPage templated:
                    foreach (Element child in templated.LogicalChildren)
                    {
                        Walk(child, 0);
                    }
                    break;
            }
        }

        private void Walk(Element element, int depth)
        {
            if (element is VisualElement visual && !IsShown(visual))
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    WriteLabel(label, depth);
                    return;
                case Button button:
                    Line(depth, Make("button", button), $"button \"{ButtonText(button)}\"{State(button)}");
                    return;
                case ImageButton imageButton:
                    Line(depth, Make("button", imageButton), $"image button \"{ImageName(imageButton.Source)}\"{State(imageButton)}");
                    return;
                case Entry entry:
                    Line(depth, Make("entry", entry), $"entry \"{entry.Placeholder}\" = {EntryText(entry.Text, entry.IsPassword)}{State(entry)}{ErrorText(entry)}");
                    return;
                case Editor editor:
                    Line(depth, Make("editor", editor), $"editor \"{editor.Placeholder}\" = {EntryText(editor.Text, false)}{State(editor)}");
                    return;
                case SearchBar searchBar:
                    Line(depth, Make("search", searchBar), $"search bar \"{searchBar.Placeholder}\" = {EntryText(searchBar.Text, false)}{State(searchBar)}");
                    return;
                case Picker picker:
                    WritePicker(picker, depth);
                    return;
                case DatePicker datePicker:
                    Line(depth, Make("date", datePicker), $"date = {datePicker.Date.ToString(string.IsNullOrEmpty(datePicker.Format) ? "d" : datePicker.Format, CultureInfo.CurrentCulture)}{State(datePicker)}");
                    return;
                case TimePicker timePicker:
                    Line(depth, Make("time", timePicker), $"time = {DateTime.Today.Add(timePicker.Time).ToString(string.IsNullOrEmpty(timePicker.Format) ? "t" : timePicker.Format, CultureInfo.CurrentCulture)}{State(timePicker)}");
                    return;
                case Switch toggle:
                    Line(depth, Make("switch", toggle), $"switch {(toggle.IsToggled ? "on" : "off")}{State(toggle)}");
                    return;
                case CheckBox checkBox:
                    Line(depth, Make("checkbox", checkBox), $"checkbox [{(checkBox.IsChecked ? "x" : " ")}]{State(checkBox)}");
                    return;
                case RadioButton radio:
                    Line(depth, Make("radio", radio), $"radio ({(radio.IsChecked ? "x" : " ")}) \"{radio.Content}\"{State(radio)}");
                    return;
                case Slider slider:
                    Line(depth, Make("slider", slider), $"slider {slider.Value.ToString(CultureInfo.InvariantCulture)} ({slider.Minimum.ToString(CultureInfo.InvariantCulture)}..{slider.Maximum.ToString(CultureInfo.InvariantCulture)}){State(slider)}");
                    return;
                case Stepper stepper:
                    Line(depth, Make("stepper", stepper), $"stepper {stepper.Value.ToString(CultureInfo.InvariantCulture)}{State(stepper)}");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Line(depth, Make("indicator", indicator), "activity indicator (spinning)");
                    }
                    return;
                case ProgressBar progress:
                    Line(depth, Make("progress", progress), $"progress {progress.Progress:P0}");
                    return;
                case WebView webView:
                    Line(depth, Make("web", webView), $"web view {WebSource(webView)}");
                    return;
                case Image image:
                    if (image.Source != null)
                    {
                        Line(depth, Make("image", image), $"image \"{ImageName(image.Source)}\"{Tappable(image)}");
                    }
                    return;
                case BoxView _:
                    return;
                case ListView list:
                    WriteList(list, depth);
                    return;
                case ItemsView items:
                    WriteItemsView(items, depth);
                    return;
                case TableView table:
                    WriteTable(table, depth);
                    return;
            }

            IEnumerable<Element> children = Children(element);
            if (element is View view && IsTappable(view))
            {
                Line(depth, Make("tap area", view), $"tappable {view.GetType().Name}{State(view)}");
                depth++;
            }
            foreach (Element child in children)
            {
                Walk(child, depth);
            }
        }

        private static IEnumerable<Element> Children(Element element)
        {
            IEnumerable<Element> children = element.LogicalChildren;
            if (element is Grid)
            {
                children = children.OrderBy(c => c is BindableObject b ? Grid.GetRow(b) : 0).ThenBy(c => c is BindableObject b ? Grid.GetColumn(b) : 0).ToList();
            }
            return children.ToList();
        }

        private void WriteLabel(Label label, int depth)
        {
            string text = label.FormattedText != null
                ? string.Concat(label.FormattedText.Spans.Select(s => s.Text))
                : label.Text;
            bool tappable = IsTappable(label);
            var links = label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList() ?? new List<Span>();
            if (string.IsNullOrWhiteSpace(text) && !tappable)
            {
                return;
            }
            Line(depth, Make("label", label), $"label {Quote(text)}{Tappable(label)}");
            foreach (Span span in links)
            {
                Line(depth + 1, new Target { Kind = "link", Key = span, Owner = label }, $"link {Quote(span.Text)}");
            }
        }

        private void WritePicker(Picker picker, int depth)
        {
            IList<string> items = picker.Items;
            string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? Quote(items[picker.SelectedIndex]) : "(none)";
            string options = items.Count == 0 ? " · no options"
                : items.Count <= 8 ? " · options: " + string.Join(" | ", items)
                : $" · {items.Count} options";
            string title = string.IsNullOrEmpty(picker.Title) ? "" : $" \"{picker.Title}\"";
            Line(depth, Make("picker", picker), $"picker{title} = {selected}{options}{State(picker)}");
        }

        private void WriteList(ListView list, int depth)
        {
            if (list.Header is View header)
            {
                Walk(header, depth);
            }
            else if (list.Header != null && list.HeaderTemplate == null)
            {
                Plain(depth, Quote(list.Header.ToString()));
            }

            var templated = (TemplatedItemsList<ItemsView<Cell>, Cell>)((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var groups = new List<(Cell Header, TemplatedItemsList<ItemsView<Cell>, Cell> Items)>();
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    groups.Add((templated[g], (TemplatedItemsList<ItemsView<Cell>, Cell>)((ITemplatedItemsList<Cell>)templated).GetGroup(g)));
                }
            }
            else
            {
                groups.Add((null, templated));
            }
            int count = groups.Sum(g => g.Items.Count);

            string extra = (list.IsRefreshing ? " refreshing" : "") + (list.IsPullToRefreshEnabled && list.RefreshCommand != null ? " · refresh N reloads" : "");
            Line(depth, Make("list", list), $"list ({Items(count)}){extra}{State(list)}");

            int shown = 0;
            for (int g = 0; g < groups.Count && shown < MaxListItems; g++)
            {
                if (groups[g].Header != null)
                {
                    Plain(depth + 1, "group:");
                    WriteCell(groups[g].Header, depth + 2);
                }
                List<object> items = groups[g].Items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                for (int i = 0; i < items.Count && shown < MaxListItems; i++, shown++)
                {
                    Cell cell = _host.CellFor(list, groups[g].Items, i, items[i]);
                    WriteItem(list, list.IsGroupingEnabled ? g : -1, i, cell, depth + 1);
                }
            }
            if (shown < count)
            {
                Plain(depth + 1, $"... {count - shown} more not shown");
            }

            if (list.Footer is View footer)
            {
                Walk(footer, depth);
            }
        }

        private void WriteItem(ListView list, int group, int index, Cell cell, int depth)
        {
            bool selected = list.SelectedItem != null && ReferenceEquals(list.SelectedItem, cell.BindingContext);
            Line(depth, new Target { Kind = "item", Key = cell, Owner = list, Group = group, Index = index }, $"item {index + 1}{(selected ? " (selected)" : "")}{(cell.IsEnabled ? "" : " (disabled)")}");
            WriteCell(cell, depth + 1);
            foreach (MenuItem action in cell.ContextActions)
            {
                Line(depth + 1, new Target { Kind = "context action", Key = action }, $"context action \"{action.Text}\"{(action.IsEnabled ? "" : " (disabled)")}");
            }
        }

        private void WriteCell(Cell cell, int depth)
        {
            switch (cell)
            {
                case ViewCell viewCell:
                    if (viewCell.View != null)
                    {
                        Walk(viewCell.View, depth);
                    }
                    break;
                case SwitchCell switchCell:
                    Line(depth, new Target { Kind = "switch cell", Key = switchCell }, $"{Quote(switchCell.Text)} switch {(switchCell.On ? "on" : "off")}");
                    break;
                case EntryCell entryCell:
                    Line(depth, new Target { Kind = "entry cell", Key = entryCell }, $"{Quote(entryCell.Label)} entry \"{entryCell.Placeholder}\" = {EntryText(entryCell.Text, false)}");
                    break;
                case TextCell textCell:
                    Text(depth, textCell.Text);
                    Text(depth, textCell.Detail);
                    break;
            }
        }

        private void Text(int depth, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                Plain(depth, Quote(text));
            }
        }

        /// <summary>
        /// A line without a number, lined up with the numbered ones' text.
        /// </summary>
        private void Plain(int depth, string text)
        {
            _sb.AppendLine(new string(' ', depth * 3 + 4) + text);
        }

        private void WriteItemsView(ItemsView items, int depth)
        {
            var data = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Line(depth, Make("list", items), $"list ({Items(data.Count)}){State(items)}");
            if (data.Count == 0)
            {
                if (items.EmptyView is View emptyView)
                {
                    Walk(emptyView, depth + 1);
                }
                else if (items.EmptyView != null)
                {
                    Text(depth + 1, items.EmptyView.ToString());
                }
                return;
            }
            object selectedItem = (items as SelectableItemsView)?.SelectedItem;
            for (int i = 0; i < data.Count && i < MaxListItems; i++)
            {
                object item = data[i];
                bool selected = selectedItem != null && Equals(selectedItem, item);
                Line(depth + 1, new Target { Kind = "item", Key = item ?? i, Owner = items, Item = item, Index = i }, $"item {i + 1}{(selected ? " (selected)" : "")}");
                View view = _host.ItemViewFor(items, item);
                if (view != null)
                {
                    Walk(view, depth + 2);
                }
                else
                {
                    Text(depth + 2, item?.ToString());
                }
            }
        }

        private void WriteTable(TableView table, int depth)
        {
            foreach (TableSection section in table.Root)
            {
                if (!string.IsNullOrEmpty(section.Title))
                {
                    Plain(depth, $"section {Quote(section.Title)}");
                }
                foreach (Cell cell in section)
                {
                    Line(depth, new Target { Kind = "cell", Key = cell, Owner = table }, "cell");
                    WriteCell(cell, depth + 1);
                }
            }
        }

        private Target Make(string kind, object key)
        {
            return new Target { Kind = kind, Key = key };
        }

        private void Line(int depth, Target target, string text)
        {
            string indent = new string(' ', depth * 3);
            target.Text = text;
            if (_inert)
            {
                _sb.AppendLine($"{indent}  · {text}");
                return;
            }
            target.Number = _targets.Count + 1;
            _targets.Add(target);
            _sb.AppendLine($"{indent}{target.Number,2}. {text}");
        }

        public static bool IsShown(VisualElement element)
        {
            return element.IsVisible && element.Opacity > 0.01;
        }

        public static bool IsTappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        private static string Tappable(View view)
        {
            return IsTappable(view) ? " (tap)" : "";
        }

        private string State(VisualElement element)
        {
            var states = new List<string>();
            if (!element.IsEnabled)
            {
                states.Add("disabled");
            }
            if (element is InputView input && input.IsReadOnly)
            {
                states.Add("read-only");
            }
            if (element.IsFocused)
            {
                states.Add("focused");
            }
            if (element is View view && !(element is Label) && !(element is Image) && IsTappable(view) && !(element is Layout))
            {
                states.Add("tap");
            }
            return states.Count == 0 ? "" : " (" + string.Join(", ", states) + ")";
        }

        private static string ErrorText(VisualElement element)
        {
            string error = element.GetType().GetProperty("ErrorText")?.GetValue(element) as string;
            return string.IsNullOrEmpty(error) ? "" : $" ! {error}";
        }

        private static string ButtonText(Button button)
        {
            if (!string.IsNullOrEmpty(button.Text))
            {
                return button.Text;
            }
            return ImageName(button.ImageSource);
        }

        private static string EntryText(string text, bool password)
        {
            if (password && !string.IsNullOrEmpty(text))
            {
                return new string('*', text.Length) + " (password)";
            }
            return Quote(text ?? "");
        }

        private static string WebSource(WebView webView)
        {
            switch (webView.Source)
            {
                case UrlWebViewSource url:
                    return url.Url;
                case HtmlWebViewSource html:
                    return $"(html, {html.Html?.Length ?? 0} characters)";
                default:
                    return "(empty)";
            }
        }

        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return "glyph " + font.Glyph;
                case null:
                    return "";
                default:
                    return "(" + source.GetType().Name.Replace("ImageSource", "").ToLowerInvariant() + " image)";
            }
        }

        private static string Items(int count)
        {
            return count == 1 ? "1 item" : $"{count} items";
        }

        private static string Quote(string text)
        {
            if (text == null)
            {
                return "\"\"";
            }
            return "\"" + text.Replace("\r\n", "\n").Replace("\n", " / ") + "\"";
        }
    }
}
