// What the renderers of the Android platform do for the views on screen, without drawing: each visible view gets a
// node (its text as the screen shows it), focus requests open the keyboard or the picker dialogs, and list rows
// that fit on the screen get ItemAppearing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    /// <summary>One view on the screen: what it shows (Line), the text a touch finds it by (Text), and the list row it is in.</summary>
    sealed class Node
    {
        /// <summary>
        /// Collect turns a page into a flat list of Node entries by walking its logical children
        /// depth-first, and Render walks the page that Front finds to add focus handling and send
        /// ItemAppearing. Both pass every view through Hook, which marks it platform-enabled but
        /// subscribes its handlers only once per view, using a weak table. Focused holds the single
        /// view with the keyboard or dialog, and Focus unfocuses the previous view before taking
        /// its place.
        /// </summary>
        public Element Element;
        public string Kind;
        public string Text;
        public string Line;
        public int Depth;
        public Node Row;
        public ListView List;
        public int Group = -1;
        public int Index;
        public Cell Cell;
    }

    static class Views
    {
        static readonly ConditionalWeakTable<VisualElement, object> hooked = new ConditionalWeakTable<VisualElement, object>();
        static readonly ConditionalWeakTable<ListView, HashSet<object>> appeared = new ConditionalWeakTable<ListView, HashSet<object>>();

        /// <summary>The input view that has the keyboard, if any.</summary>
        internal static VisualElement Focused;

        /// <summary>The page whose content is shown: following the navigation, the detail (or the open menu) and the current tab.</summary>
        internal static Page Leaf(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation: return navigation.CurrentPage == null ? page : Leaf(navigation.CurrentPage);
                case FlyoutPage flyout: return Leaf(flyout.IsPresented ? flyout.Flyout : flyout.Detail);
                default: return page;
            }
        }

        /// <summary>The top popup, else the leaf of the page in front.</summary>
        internal static Page Front()
        {
            if (!Phone.IsStarted) return null;
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0) return popups[popups.Count - 1];
            var root = Display.Root;
            return root == null ? null : Leaf(root);
        }

        static bool Hidden(VisualElement view)
        {
            return !view.IsVisible || view.Opacity <= 0 || view.Scale <= 0.01
                   || view.HeightRequest >= 0 && view.HeightRequest <= 1 || view.WidthRequest >= 0 && view.WidthRequest <= 1;
        }

        /// <summary>The nodes of a page's content in screen order.</summary>
        internal static List<Node> Collect(Page page)
        {
            var nodes = new List<Node>();
            if (page is ContentPage content && content.Content != null)
            {
                Walk(content.Content, 0, nodes, null);
            }
            return nodes;
        }

        static void Add(List<Node> nodes, Element element, string kind, string text, string line, int depth, Node row)
        {
            nodes.Add(new Node { Element = element, Kind = kind, Text = text, Line = line, Depth = depth, Row = row });
        }

        internal static void Walk(Element element, int depth, List<Node> nodes, Node row)
        {
            if (element is VisualElement visual)
            {
                Hook(visual);
                if (Hidden(visual)) return;
            }
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) Add(nodes, label, "label", text.Trim(), text.Trim(), depth, row);
                    return;
                case Button button:
                    var caption = !string.IsNullOrEmpty(button.Text) ? button.Text : FileName(button.ImageSource);
                    Add(nodes, button, "button", caption, "[ " + caption + " ]" + disabled, depth, row);
                    return;
                case Entry entry:
                    Add(nodes, entry, "entry", entry.Placeholder, Field(entry.Placeholder, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text) + disabled, depth, row);
                    return;
                case Editor editor:
                    Add(nodes, editor, "entry", editor.Placeholder, Field(editor.Placeholder, editor.Text) + disabled, depth, row);
                    return;
                case SearchBar search:
                    Add(nodes, search, "entry", search.Placeholder, Field(search.Placeholder ?? "Search", search.Text) + disabled, depth, row);
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    Add(nodes, picker, "picker", picker.Title, (string.IsNullOrEmpty(picker.Title) ? "" : picker.Title + ": ") + "<" + selected + ">" + disabled, depth, row);
                    return;
                case DatePicker date:
                    var shown = date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format);
                    Add(nodes, date, "date", shown, "<" + shown + ">" + disabled, depth, row);
                    return;
                case TimePicker time:
                    var at = DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format);
                    Add(nodes, time, "time", at, "<" + at + ">" + disabled, depth, row);
                    return;
                case Switch toggle:
                    Add(nodes, toggle, "toggle", null, "Switch: " + (toggle.IsToggled ? "on" : "off") + disabled, depth, row);
                    return;
                case CheckBox check:
                    Add(nodes, check, "toggle", null, (check.IsChecked ? "[x]" : "[ ]") + disabled, depth, row);
                    return;
                case Messier16.Forms.Controls.Checkbox check16:
                    Add(nodes, check16, "toggle", null, (check16.Checked ? "[x]" : "[ ]") + disabled, depth, row);
                    return;
                case XamForms.Controls.Calendar calendar:
                    Add(nodes, calendar, "calendar", calendar.TitleLabelText,
                        "Calendar: " + (calendar.TitleLeftArrow.IsVisible ? "[❰] " : "") + calendar.TitleLabelText + " [❱]" + Days(calendar), depth, row);
                    nodes.Add(new Node { Element = calendar.TitleLeftArrow, Kind = "button", Text = calendar.TitleLeftArrow.Text, Depth = depth + 1, Row = row });
                    nodes.Add(new Node { Element = calendar.TitleRightArrow, Kind = "button", Text = calendar.TitleRightArrow.Text, Depth = depth + 1, Row = row });
                    return;
                case Image image:
                    var file = FileName(image.Source);
                    Add(nodes, image, "image", file, "(image " + file + ")", depth, row);
                    return;
                case WebView web:
                    Add(nodes, web, "web", null, "WebView: " + WebSource(web.Source), depth, row);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Add(nodes, busy, "busy", null, "(loading...)", depth, row);
                    return;
                case ListView list:
                    WalkList(list, depth, nodes);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, depth + 1, nodes, row);
            }
        }

        /// <summary>The days of the month shown, a week (from Sunday) a line; a special date's day is marked "*" for its colour, "(file)" for its image, "(x)" when not selectable.</summary>
        static string Days(XamForms.Controls.Calendar calendar)
        {
            var text = "";
            for (var day = calendar.StartDate; day.Month == calendar.StartDate.Month; day = day.AddDays(1))
            {
                var special = calendar.SpecialDates.Where(d => d.Date.Date == day).ToList();
                text += (day.Day == 1 || day.DayOfWeek == DayOfWeek.Sunday ? "\n  " : " ") + day.Day
                        + (special.Any(d => d.BackgroundColor != null) ? "*" : "")
                        + string.Concat(special.Where(d => d.BackgroundImage != null).Select(d => "(" + d.BackgroundImage.File + ")"))
                        + (special.Any(d => !d.Selectable) ? "(x)" : "");
            }
            return text;
        }

        static string Field(string placeholder, string text)
        {
            return (string.IsNullOrEmpty(placeholder) ? "" : placeholder + ": ") + "\"" + (text ?? "") + "\"";
        }

        internal static string FileName(ImageSource source)
        {
            return source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source == null ? "" : "(image)";
        }

        static string WebSource(WebViewSource source)
        {
            switch (source)
            {
                case UrlWebViewSource url:
                    return url.Url;
                case HtmlWebViewSource html:
                    var body = System.Text.RegularExpressions.Regex.Replace(html.Html ?? "", "<(script|style)[^>]*>.*?</\\1>|<[^>]+>", " ", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    body = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(body, "\\s+", " ")).Trim();
                    return "html, " + (html.Html?.Length ?? 0) + " chars: " + (body.Length > 80 ? body.Substring(0, 80) + "..." : body);
                default:
                    return "(empty)";
            }
        }

        /// <summary>Rows through the templates (ListView.TemplatedItems), with group headers.</summary>
        static void WalkList(ListView list, int depth, List<Node> nodes)
        {
            var controller = (IListViewController)list;
            if (controller.HeaderElement != null) Walk(controller.HeaderElement, depth + 1, nodes, null);
            else if (list.Header is string header) Add(nodes, list, "label", header, header, depth + 1, null);
            var items = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var header = new List<Node>();
                    var title = CellText(group.HeaderContent, depth + 1, header, null);
                    if (string.IsNullOrEmpty(title)) title = controller.GetDisplayTextFromGroup(group.BindingContext);
                    nodes.Add(new Node { Element = list, Kind = "group", Text = title, Line = "# " + title, Depth = depth + 1 });
                    // The header's own views (e.g. a tappable image) can be touched; its line says what they show.
                    header.ForEach(n => n.Line = null);
                    nodes.AddRange(header);
                    for (int i = 0; i < group.Count; i++)
                    {
                        AddRow(list, g, i, group[i], depth, nodes);
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    AddRow(list, -1, i, items[i], depth, nodes);
                }
            }
            if (controller.FooterElement != null) Walk(controller.FooterElement, depth + 1, nodes, null);
        }

        static void AddRow(ListView list, int group, int index, Cell cell, int depth, List<Node> nodes)
        {
            var row = new Node { Element = cell, Kind = "row", List = list, Group = group, Index = index, Cell = cell, Depth = depth + 1 };
            nodes.Add(row);
            var inner = new List<Node>();
            row.Text = CellText(cell, depth + 2, inner, row);
            row.Line = "- " + row.Text;
            foreach (var node in inner) node.Line = null;
            nodes.AddRange(inner);
        }

        /// <summary>The texts of a cell joined with " | "; its views become nodes (with no line of their own) in inner.</summary>
        static string CellText(Cell cell, int depth, List<Node> inner, Node row)
        {
            switch (cell)
            {
                case null:
                    return null;
                case ViewCell viewCell:
                    if (viewCell.View == null) return "";
                    Walk(viewCell.View, depth, inner, row);
                    return string.Join(" | ", inner.Where(n => n.Line != null).Select(n => n.Kind == "label" ? n.Text : n.Line));
                default:
                    return cell.BindingContext?.ToString();
            }
        }

        // ---------------- renderers ----------------

        /// <summary>What the renderers do for the views of the page in front after each piece of work: focus handling and list ItemAppearing.</summary>
        internal static void Render()
        {
            var front = Front();
            if (front == null || !Phone.IsStarted) return;
            Attach(front, true);
        }

        /// <summary>Every view of the page has a renderer (IsPlatformEnabled, focus handling); shown lists send ItemAppearing.</summary>
        internal static void Attach(Element element, bool shown)
        {
            if (element is VisualElement visual)
            {
                Hook(visual);
                shown = shown && visual.IsVisible;
            }
            if (element is ListView list && shown)
            {
                SendAppearing(list);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Attach(child, shown);
            }
        }

        /// <summary>Rows that fit in the list's height (the first screenful, or all after Scroll) get ItemAppearing once.</summary>
        internal static void SendAppearing(ListView list, bool all = false)
        {
            var seen = appeared.GetOrCreateValue(list);
            var height = list.Height > 0 ? list.Height : Display.Size.Height;
            double used = 0;
            // A scroll to the end reaches the rows there now, not those its ItemAppearing handlers add.
            foreach (var cell in all ? Rows(list).ToList() : Rows(list))
            {
                if (!all && used >= height) break;
                used += list.RowHeight > 0 ? list.RowHeight : cell != null && cell.Height > 0 ? cell.Height : 48;
                if (cell?.BindingContext == null || seen.Contains(cell.BindingContext)) continue;
                seen.Add(cell.BindingContext);
                list.SendCellAppearing(cell);
            }
        }

        /// <summary>The list's cells in screen order, made as they are reached (null for a group header).</summary>
        static IEnumerable<Cell> Rows(ListView list)
        {
            var items = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (int i = 0; i < items.Count; i++) yield return items[i];
                yield break;
            }
            for (int g = 0; g < items.Count; g++)
            {
                yield return null;
                var group = items.GetGroup(g);
                for (int i = 0; i < group.Count; i++) yield return group[i];
            }
        }

        /// <summary>Like a renderer, answers Focus() requests: input views get the keyboard, pickers open their dialog.</summary>
        static void Hook(VisualElement view)
        {
            view.IsPlatformEnabled = true;
            if (hooked.TryGetValue(view, out _)) return;
            hooked.Add(view, null);
            if (view is WebView web)
            {
                // The device runs no JavaScript (and loads no web pages): a script fails, and Android's WebView
                // answers a script that fails with "null". Eval, which wants no answer, does nothing.
                ((IWebViewController)web).EvaluateJavaScriptRequested += script =>
                {
                    Phone.Log("WebView: no script engine to run " + script);
                    return System.Threading.Tasks.Task.FromResult("null");
                };
            }
            ((IVisualElementController)view).FocusChangeRequested += (s, e) =>
            {
                if (e.Focus) e.Result = Focus(view);
                else Unfocus(view);
            };
        }

        internal static bool Focus(VisualElement view)
        {
            if (!view.IsEnabled) return false;
            if (Focused != null && Focused != view) Unfocus(Focused);
            Focused = view;
            ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            switch (view)
            {
                case Picker picker:
                    Phone.ShowDialog(new Dialog
                    {
                        Title = picker.Title,
                        Items = picker.Items.ToList(),
                        Buttons = new List<string> { "Cancel" },
                        Cancelable = true,
                        Target = picker,
                        OnAnswer = answer =>
                        {
                            var index = answer == null || answer == "Cancel" ? -1 : picker.Items.IndexOf(answer);
                            if (index >= 0) ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                            Unfocus(picker);
                        },
                    });
                    break;
                case DatePicker date:
                    Phone.ShowDialog(new Dialog
                    {
                        Title = date.Date.ToString("ddd, MMM d, yyyy"),
                        Message = "(choose a date)",
                        Buttons = new List<string> { "Cancel", "OK" },
                        Cancelable = true,
                        Target = date,
                        OnAnswer = answer => Unfocus(date),
                    });
                    break;
                case TimePicker time:
                    Phone.ShowDialog(new Dialog
                    {
                        Title = DateTime.Today.Add(time.Time).ToString("t"),
                        Message = "(choose a time)",
                        Buttons = new List<string> { "Cancel", "OK" },
                        Cancelable = true,
                        Target = time,
                        OnAnswer = answer => Unfocus(time),
                    });
                    break;
            }
            return true;
        }

        internal static void Unfocus(VisualElement view)
        {
            if (Focused == view) Focused = null;
            if (view.IsFocused)
            {
                ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
        }
    }
}
