// What the phone's screen shows, read from the shown Xamarin.Forms pages: route, title, toolbar, tabs,
// the visible controls and list rows of the current page, the flyout and open dialogs. Each item
// knows how a finger acts on it, through the entry points a phone's renderers use (SendClicked,
// SendTapped, NotifyRowTapped, MenuItem activation, Shell flyout selection, dialog results).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace PhoneDevice
{
    internal sealed class ScreenItem
    {
        public string Kind, Text, Line, Name;
        public Element Element;
        public Action Tap;
        public readonly List<ScreenItem> Parts = new List<ScreenItem>();

        public IEnumerable<string> Texts => new[] { Text, Name }.Concat(Parts.SelectMany(p => p.Texts));
    }

    internal sealed class Screen
    {
        #region Reading the screen

        private readonly FormsPlatform _platform;
        private readonly Dictionary<Element, string> _names = new Dictionary<Element, string>();

        public List<ScreenItem> Items { get; } = new List<ScreenItem>();

        /// <summary>One line an item; line breaks within a text become spaces.</summary>
        public IEnumerable<string> Lines => Items.Select(i => i.Line.ReplaceLineEndings(" "));

        /// <summary>Every item, list rows followed by their parts.</summary>
        public IEnumerable<ScreenItem> AllItems => Items.SelectMany(i => new[] { i }.Concat(i.Parts.SelectMany(p => new[] { p }.Concat(p.Parts))));

        public Screen(FormsPlatform platform)
        {
            _platform = platform;
            var pages = platform.ShownPages;
            var page = platform.CurrentPage ?? throw new InvalidOperationException("no page is shown");
            var shell = pages.OfType<Shell>().FirstOrDefault();
            Add("route", null, "route: " + (platform.Application.MainPage as Shell)?.CurrentState?.Location?.OriginalString);
            Add("page", null, "page: " + page.GetType().Name);
            var title = (page.Parent as MultiPage<Page> ?? page).Title;
            Add("title", title, "title: " + title);
            foreach (var item in pages.Where(p => !(p is Shell)).SelectMany(p => p.ToolbarItems).OrderBy(t => t.Order).ThenBy(t => t.Priority))
            {
                var toolbarItem = item;
                var text = string.IsNullOrEmpty(item.Text) ? Describe(item.IconImageSource) : item.Text;
                Add("toolbar", text, "toolbar: " + text + Disabled(item.IsEnabled), item, () => ((IMenuItemController)toolbarItem).Activate(), item.AutomationId);
            }

            if (shell != null && Effective(page, Shell.TabBarIsVisibleProperty, true))
            {
                var section = shell.CurrentItem?.CurrentItem;
                var tabs = (shell.CurrentItem?.Items.Count > 1 ? shell.CurrentItem.Items.Cast<BaseShellItem>() : Enumerable.Empty<BaseShellItem>())
                    .Concat(section?.Items.Count > 1 ? section.Items : Enumerable.Empty<BaseShellItem>());
                foreach (var tab in tabs)
                {
                    var target = tab;
                    Add("tab", tab.Title, "tab: " + tab.Title + (tab == section || tab == section?.CurrentItem ? " (selected)" : ""), tab, () => ((IShellController)shell).OnFlyoutItemSelected(target));
                }
            }

            foreach (var tabbed in pages.OfType<TabbedPage>())
            {
                foreach (var child in tabbed.Children)
                {
                    var tab = child;
                    Add("tab", child.Title, "tab: " + child.Title + (child == tabbed.CurrentPage ? " (selected)" : ""), child, () => tabbed.CurrentPage = tab);
                }
            }

            Walk(page, Items);
            if (shell != null && Effective(page, Shell.FlyoutBehaviorProperty, FlyoutBehavior.Flyout) == FlyoutBehavior.Flyout)
            {
                foreach (var element in ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g))
                {
                    var text = (element as BaseShellItem)?.Title ?? (element as MenuItem)?.Text;
                    Add("flyout", text, "flyout: " + text, element, () => ((IShellController)shell).OnFlyoutItemSelected(element));
                }
            }

            AddDialogs();
        }

        private ScreenItem Add(string kind, string text, string line, Element element = null, Action tap = null, string name = null, List<ScreenItem> into = null)
        {
            var item = new ScreenItem { Kind = kind, Text = text, Line = line, Element = element, Tap = tap, Name = name };
            (into ?? Items).Add(item);
            return item;
        }

        private static string Disabled(bool enabled) => enabled ? "" : " (disabled)";

        /// <summary>An icon as "icon:" and its glyph's code points (font icons), else its file name.</summary>
        private static string Describe(ImageSource source) => source is FontImageSource font
            ? "icon:" + string.Concat(font.Glyph?.Select(c => ((int)c).ToString("X4")) ?? Enumerable.Empty<string>())
            : (source as FileImageSource)?.File;

        /// <summary>A Shell attached property as it applies to the page: set on the page or the nearest element holding it.</summary>
        private static T Effective<T>(Element element, BindableProperty property, T fallback)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current.IsSet(property))
                {
                    return (T)current.GetValue(property);
                }
            }

            return fallback;
        }

        private void AddDialogs()
        {
            foreach (var dialog in _platform.Dialogs)
            {
                var (kind, title, message, buttons) = dialog is AlertArguments alert
                    ? ("alert", alert.Title, alert.Message, new[] { alert.Accept, alert.Cancel })
                    : dialog is ActionSheetArguments sheet ? ("sheet", sheet.Title, null, (sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Destruction).Append(sheet.Cancel).ToArray()) : (null, null, null, null);
                Add(kind, title, kind + ": " + title);
                if (message != null)
                {
                    Add(kind + " message", message, kind + " message: " + message);
                }

                foreach (var button in buttons.Where(b => b != null))
                {
                    Add(kind + " button", button, kind + " button: " + button, null, () => _platform.Answer(dialog, button));
                }
            }
        }

        #endregion

        #region Walking the page

        /// <summary>
        /// Only IsVisible, Opacity and Scale decide here whether an element is seen. Unlike a
        /// phone's display, elements scrolled out of a ScrollView or placed outside the page's
        /// bounds are still walked and listed.
        /// </summary>
        private void Walk(Element element, List<ScreenItem> into)
        {
            // What is hidden, transparent or scaled to nothing is not seen.
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0 || visual.Scale == 0))
            {
                return;
            }

            LearnNames(element);
            var name = _names.TryGetValue(element, out var field) ? field : element.AutomationId ?? element.ClassId ?? element.StyleId;
            switch (element)
            {
                case Label label:
                    var text = (_platform.GetRenderer(label) as LabelRenderer)?.Control?.Text ?? label.FormattedText?.ToString() ?? label.Text;
                    Add("label", text, "label: " + text, label, GestureTap(label), name, into);
                    return;
                case Button button:
                    Add("button", button.Text, "button: " + button.Text + Disabled(button.IsEnabled), button, button.SendClicked, name, into);
                    return;
                case InputView input when input is Entry || input is Editor:
                    var value = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    var placeholder = string.IsNullOrEmpty(input.Placeholder) ? name : input.Placeholder;
                    Add("entry", placeholder, "entry: " + placeholder + ": " + value + Disabled(input.IsEnabled), input, null, name, into);
                    return;
                case CheckBox checkBox:
                    Add("checkbox", Beside(checkBox), $"checkbox: [{(checkBox.IsChecked ? "x" : " ")}] {Beside(checkBox)}", checkBox, () => checkBox.IsChecked = !checkBox.IsChecked, name, into);
                    return;
                case Switch toggle:
                    Add("switch", Beside(toggle), $"switch: [{(toggle.IsToggled ? "x" : " ")}] {Beside(toggle)}", toggle, () => toggle.IsToggled = !toggle.IsToggled, name, into);
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    var title = string.IsNullOrEmpty(picker.Title) ? name : picker.Title;
                    Add("picker", title, $"picker: {title}: {selected} [{string.Join(" | ", picker.Items)}]", picker, null, name, into);
                    return;
                case Slider slider:
                    Add("slider", Beside(slider), $"slider: {Beside(slider)}: {slider.Value}{Disabled(slider.IsEnabled)}", slider, null, name, into);
                    return;
                case BoxView box:
                    Add("box", name, "box: " + box.Color.ToHex(), box, null, name, into);
                    return;
                case ListView list:
                    WalkList(list, into);
                    return;
                case ItemsView items:
                    WalkItems(items, into);
                    return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !((IElementController)view).LogicalChildren.Any():
                    var image = name ?? Describe((view as Image)?.Source);
                    Add("image", image, "image: " + image, view, GestureTap(view), name, into);
                    return;
                case FFImageLoading.Forms.CachedImage cached when into != Items:
                    // Within a list row an image is a part by its file: shown by "row", not in the row's line.
                    Add("image", null, "image: " + ((cached.Source as FFImageLoading.Svg.Forms.SvgImageSource)?.File ?? Describe(cached.Source)), cached, null, name, into);
                    return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, into);
            }
        }

        /// <summary>The rows the list's renderer would show, made from the list's templated items.</summary>
        private void WalkList(ListView list, List<ScreenItem> into)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < templated.Count; i++)
            {
                var (index, cell) = (i, templated[i]);
                AddRow(cell, () => list.NotifyRowTapped(index, cell), into);
            }
        }

        private void AddRow(Element content, Action tap, List<ScreenItem> into)
        {
            var row = Add("row", null, null, content, tap, null, into);
            switch (content)
            {
                case TextCell textCell:
                    Add("label", textCell.Text, null, into: row.Parts);
                    Add("label", textCell.Detail, null, into: row.Parts);
                    break;
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, row.Parts);
                    break;
                case View view:
                    Walk(view, row.Parts);
                    break;
            }

            row.Line = "row: " + string.Join(" | ", row.Parts.Select(p => p.Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>CollectionView: each item realised from the item template; a tap selects it.</summary>
        private void WalkItems(ItemsView items, List<ScreenItem> into)
        {
            // Every item of ItemsSource becomes a row here. A CollectionView on a phone realises
            // views only for the items in or near its visible area.
            foreach (var item in items.ItemsSource ?? Array.Empty<object>())
            {
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = items;
                AddRow(view, items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None ? () => selectable.SelectedItem = item : (Action)null, into);
            }
        }

        /// <summary>A tap reaches the nearest element, the view itself or one holding it, that has tap gesture recognizers.</summary>
        private static Action GestureTap(Element element)
        {
            for (var current = element; current != null && !(current is Page) && !(current is Cell); current = current.Parent)
            {
                if (current is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    return () => view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(r => r.SendTapped(view));
                }
            }

            return null;
        }

        /// <summary>The label beside a check box, switch or slider: in the same layout (same grid row first), else one level up.</summary>
        private static string Beside(View view)
        {
            for (Element child = view, parent = view.Parent; parent != null && !(parent is Page); child = parent, parent = parent.Parent)
            {
                var siblings = ((IElementController)parent).LogicalChildren.ToList();
                var labels = siblings.OfType<Label>().Where(l => l.IsVisible).ToList();
                var sameRow = parent is Grid ? labels.Where(l => Grid.GetRow(l) == Grid.GetRow(child)).ToList() : labels;
                var nearest = (sameRow.Count > 0 ? sameRow : labels).OrderBy(l => Math.Abs(siblings.IndexOf(l) - siblings.IndexOf(child))).FirstOrDefault();
                if (nearest != null)
                {
                    return nearest.FormattedText?.ToString() ?? nearest.Text;
                }
            }

            return null;
        }

        /// <summary>Fields of the app's pages and custom views name their elements, as x:Name makes them.</summary>
        private void LearnNames(Element owner)
        {
            for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element named)
                    {
                        _names.TryAdd(named, field.Name);
                    }
                }
            }
        }

        #endregion

        /// <summary>The first item (in screen order) one of whose texts is the query: exactly, then ignoring case, then containing it.</summary>
        public static ScreenItem Find(IEnumerable<ScreenItem> items, string query, Func<ScreenItem, IEnumerable<string>> texts)
        {
            var list = items.ToList();
            var matches = new Func<string, bool>[] { t => t == query, t => string.Equals(t, query, StringComparison.OrdinalIgnoreCase), t => t.Contains(query, StringComparison.OrdinalIgnoreCase) };
            return matches.Select(match => list.FirstOrDefault(i => texts(i).Any(t => t != null && match(t.Trim())))).FirstOrDefault(i => i != null);
        }
    }
}
