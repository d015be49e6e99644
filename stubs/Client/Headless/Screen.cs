// The phone's screen and touch, in text: what is on screen (an open dialog, else the top popup, else the page in
// front), and touches by visible text. Each touch runs on the main thread and returns when the app is idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Headless
{
    public static class Screen
    {
        /// <summary>What is on screen, one line per view.</summary>
        public static string Render()
        {
            if (Phone.ProcessEnded)
            {
                var crash = Phone.Crashes.LastOrDefault();
                return "(the app is not running" + (crash == null ? "" : "; it crashed: " + crash.GetType().Name + ": " + crash.Message) + ")" + Environment.NewLine;
            }
            return OnMain(() =>
            {
                var text = new StringBuilder();
                var dialog = Phone.TopDialog;
                if (dialog != null)
                {
                    text.AppendLine("+-- dialog --");
                    if (!string.IsNullOrEmpty(dialog.Title)) text.AppendLine("| " + dialog.Title);
                    if (!string.IsNullOrEmpty(dialog.Message)) text.AppendLine("| " + dialog.Message.Replace("\n", "\n| "));
                    foreach (var item in dialog.Items) text.AppendLine("|   " + item);
                    if (dialog.Buttons.Count > 0) text.AppendLine("| " + string.Join(" ", dialog.Buttons.Select(b => "[ " + b + " ]")));
                    text.AppendLine("+--");
                    return text.ToString();
                }
                if (Phone.CurrentActivity == null || !Phone.IsStarted)
                {
                    return "(home screen)" + Environment.NewLine;
                }
                var front = Views.Front();
                if (front == null)
                {
                    return "(blank activity)" + Environment.NewLine;
                }
                if (front is Rg.Plugins.Popup.Pages.PopupPage)
                {
                    text.AppendLine("+-- popup --");
                }
                else
                {
                    text.AppendLine(Header(front));
                    var toolbar = Toolbar(front);
                    if (toolbar.Count > 0) text.AppendLine("toolbar: " + string.Join(" ", toolbar.Select(t => "[ " + ToolbarText(t) + " ]")));
                    text.AppendLine(new string('-', 40));
                }
                foreach (var node in Views.Collect(front).Where(n => n.Line != null))
                {
                    text.AppendLine(node.Line);
                }
                if (front is Rg.Plugins.Popup.Pages.PopupPage) text.AppendLine("+--");
                return text.ToString();
            });
        }

        /// <summary>The title of the page in front, or null.</summary>
        public static string Title => OnMain(() => Views.Front()?.Title);

        /// <summary>The dialog in front, or null.</summary>
        public static Dialog Dialog => Phone.TopDialog;

        /// <summary>True if some line on screen contains the text.</summary>
        public static bool Shows(string text) => Render().Contains(text);

        static string Header(Page leaf)
        {
            var marks = "";
            bool back = Display.ModalStack.Count > 0 || UpArrow(leaf) != null, menu = false;
            for (Element e = leaf; e != null; e = e.Parent)
            {
                if (e is FlyoutPage) menu = true;
            }
            if (back) marks += "[<] ";
            else if (menu) marks += "[=] ";
            return marks + "== " + leaf.Title + " ==";
        }

        static List<ToolbarItem> Toolbar(Page leaf)
        {
            var items = new List<ToolbarItem>();
            for (Element e = leaf; e is Page page; e = e.Parent)
            {
                items.AddRange(page.ToolbarItems.Where(t => !items.Contains(t)));
            }
            return items;
        }

        /// <summary>A toolbar item shows its text, or else its icon by file name.</summary>
        static string ToolbarText(ToolbarItem item) => string.IsNullOrEmpty(item.Text) ? Views.FileName(item.IconImageSource) : item.Text;

        // ---------------- touches ----------------

        /// <summary>Taps what shows this text: a dialog button or item, a toolbar item, a button, a view with a tap gesture, or a list row.
        /// "TEXT #2" taps the second of the views that show the same text.</summary>
        public static void Tap(string text)
        {
            var nth = System.Text.RegularExpressions.Regex.Match(text, @"^(.*) #(\d+)$");
            var order = nth.Success ? int.Parse(nth.Groups[2].Value) : 1;
            text = nth.Success ? nth.Groups[1].Value : text;
            Touch(() =>
            {
                var dialog = Phone.TopDialog;
                if (dialog != null)
                {
                    var choice = Match(dialog.Items.Concat(dialog.Buttons).ToList(), s => s, text);
                    if (choice == null) throw new ScreenException("no \"" + text + "\" in the dialog");
                    return () => Phone.AnswerDialog(dialog, choice);
                }
                var front = Front();
                var candidates = new List<(string Text, Action Act, bool Enabled)>();
                if (!(front is Rg.Plugins.Popup.Pages.PopupPage))
                {
                    foreach (var item in Toolbar(front))
                    {
                        var toolbarItem = item;
                        candidates.Add((ToolbarText(item), () => ((IMenuItemController)toolbarItem).Activate(), ((IMenuItemController)toolbarItem).IsEnabled));
                    }
                }
                foreach (var node in Views.Collect(front))
                {
                    var act = TapAction(node);
                    var enabled = !(node.Element is VisualElement view) || view.IsEnabled;
                    if (act != null && node.Text != null) candidates.Add((node.Text, act, enabled));
                    if (node.Kind == "row" && node.Text != null) candidates.Add((node.Text, TapRow(node), true));
                }
                var found = Match(candidates, c => c.Text, text);
                for (int i = 1; i < order && found.Act != null; i++)
                {
                    candidates.Remove(found);
                    found = Match(candidates, c => c.Text, text);
                }
                if (found.Act == null) throw new ScreenException("nothing to tap shows \"" + text + "\"");
                if (!found.Enabled) throw new ScreenException("\"" + found.Text + "\" is disabled");
                return found.Act;
            });
        }

        /// <summary>Types into an entry, editor or search bar found by placeholder, or by order ("1", "2"...). A text ending in "\n" then presses Enter (Completed).</summary>
        public static void Type(string field, string text)
        {
            Touch(() =>
            {
                var input = Find(field, "entry");
                var view = (VisualElement)input.Element;
                if (!view.IsEnabled || view is InputView iv && iv.IsReadOnly) throw new ScreenException("\"" + field + "\" is disabled");
                return () =>
                {
                    Views.Focus(view);
                    var enter = text.EndsWith("\n");
                    var value = enter ? text.TrimEnd('\n') : text;
                    switch (view)
                    {
                        case Entry entry: entry.Text = value; break;
                        case Editor editor: editor.Text = value; break;
                        case SearchBar search: search.Text = value; break;
                    }
                    if (enter)
                    {
                        if (view is Entry e) e.SendCompleted();
                        else if (view is SearchBar s)
                        {
                            // As on Android, the search key then takes the focus off the search box.
                            ((ISearchBarController)s).OnSearchButtonPressed();
                            Views.Unfocus(s);
                        }
                    }
                };
            });
        }

        /// <summary>Picks an item in a picker found by title, by the item it shows, or by order; or in the picker dialog that is open.</summary>
        public static void Pick(string picker, string item)
        {
            Touch(() =>
            {
                var dialog = Phone.TopDialog;
                if (dialog?.Target is Picker)
                {
                    var inDialog = Match(dialog.Items, s => s, item) ?? throw new ScreenException("no \"" + item + "\" in the picker");
                    return () => Phone.AnswerDialog(dialog, inDialog);
                }
                var node = Find(picker, "picker");
                var view = (Picker)node.Element;
                if (!view.IsEnabled) throw new ScreenException("\"" + picker + "\" is disabled");
                var choice = Match(view.Items.ToList(), s => s, item) ?? throw new ScreenException("no \"" + item + "\" in " + picker);
                return () =>
                {
                    Views.Focus(view);
                    var open = Phone.TopDialog;
                    if (open?.Target == view) Phone.AnswerDialog(open, choice);
                };
            });
        }

        /// <summary>Flips the switch or checkbox next to this text (or by order "1", "2"...).</summary>
        public static void Toggle(string text)
        {
            Touch(() =>
            {
                var node = Near(text, "toggle");
                if (!((VisualElement)node.Element).IsEnabled) throw new ScreenException("\"" + text + "\" is disabled");
                return () =>
                {
                    switch (node.Element)
                    {
                        case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
                        case CheckBox check: check.IsChecked = !check.IsChecked; break;
                        case Messier16.Forms.Controls.Checkbox check16: check16.Checked = !check16.Checked; break;
                    }
                };
            });
        }

        /// <summary>Sets a date: in the date dialog that is open, else on the date picker or calendar next to this text (or by order, or by the date it shows).</summary>
        public static void Date(string field, DateTime date)
        {
            Touch(() =>
            {
                var dialog = Phone.TopDialog;
                if (dialog?.Target is DatePicker open)
                {
                    return () =>
                    {
                        open.Date = date.Date;
                        Phone.AnswerDialog(dialog, "OK");
                    };
                }
                var node = Near(field, "date", "calendar");
                if (!((VisualElement)node.Element).IsEnabled) throw new ScreenException("\"" + field + "\" is disabled");
                if (node.Element is XamForms.Controls.Calendar calendar)
                {
                    return () => calendar.ClickDate(date);
                }
                var picker = (DatePicker)node.Element;
                return () =>
                {
                    Views.Focus(picker);
                    picker.Date = date.Date;
                    var shown = Phone.TopDialog;
                    if (shown?.Target == picker) Phone.AnswerDialog(shown, "OK");
                };
            });
        }

        /// <summary>Sets a time: in the time dialog that is open, else on the time picker next to this text (or by order).</summary>
        public static void Time(string field, TimeSpan time)
        {
            Touch(() =>
            {
                var dialog = Phone.TopDialog;
                var picker = dialog?.Target as TimePicker ?? (TimePicker)Near(field, "time").Element;
                return () =>
                {
                    if (dialog?.Target != picker) Views.Focus(picker);
                    picker.Time = time;
                    var shown = Phone.TopDialog;
                    if (shown?.Target == picker) Phone.AnswerDialog(shown, "OK");
                };
            });
        }

        /// <summary>Answers the dialog in front with this button (or list item).</summary>
        public static void Answer(string button)
        {
            Touch(() =>
            {
                var dialog = Phone.TopDialog ?? throw new ScreenException("no dialog is open");
                var choice = Match(dialog.Items.Concat(dialog.Buttons).ToList(), s => s, button) ?? throw new ScreenException("no \"" + button + "\" in the dialog");
                return () => Phone.AnswerDialog(dialog, choice);
            });
        }

        /// <summary>The Back key: cancels a dialog, else closes the popup, else goes back in the pages, else leaves the app.</summary>
        public static void Back()
        {
            Phone.Back();
        }

        /// <summary>The toolbar's Up arrow ([<] on the title line): pops the page in front off its navigation page, without asking OnBackButtonPressed.</summary>
        public static void Up()
        {
            Touch(() =>
            {
                var front = Front();
                var navigation = (front is Rg.Plugins.Popup.Pages.PopupPage ? null : UpArrow(front)) ?? throw new ScreenException("no Up arrow on this screen");
                return () => navigation.PopAsync();
            });
        }

        /// <summary>The navigation page whose Up arrow the page shows: the nearest one with a page to go back to, or null.</summary>
        static NavigationPage UpArrow(Page leaf)
        {
            for (Element e = leaf; e != null; e = e.Parent)
            {
                if (e is NavigationPage navigation && navigation.StackDepth > 1) return navigation;
            }
            return null;
        }

        /// <summary>Opens the menu (the flyout of a MasterDetailPage).</summary>
        public static void Menu()
        {
            Touch(() =>
            {
                Front();
                var flyout = Display.VisiblePages.OfType<FlyoutPage>().LastOrDefault() ?? throw new ScreenException("no menu on this screen");
                return () => flyout.IsPresented = true;
            });
        }

        /// <summary>Scrolls the lists on screen to their end: all their rows get ItemAppearing.</summary>
        public static void Scroll()
        {
            Touch(() =>
            {
                var lists = Views.Collect(Front()).Where(n => n.List != null).Select(n => n.List).Distinct().ToList();
                return () => lists.ForEach(list => Views.SendAppearing(list, true));
            });
        }

        /// <summary>Pulls down the lists on screen that can be pulled to refresh (their Refreshing and RefreshCommand).</summary>
        public static void Refresh()
        {
            Touch(() =>
            {
                var lists = Views.Collect(Front()).Where(n => n.List != null && n.List.IsPullToRefreshEnabled).Select(n => n.List).Distinct().ToList();
                if (lists.Count == 0) throw new ScreenException("nothing to pull to refresh on screen");
                return () => lists.ForEach(list => ((IListViewController)list).SendRefreshing());
            });
        }

        // ---------------- finding ----------------

        static Page Front()
        {
            var dialog = Phone.TopDialog;
            if (dialog != null) throw new ScreenException("a dialog is in front: " + (dialog.Title ?? dialog.Message));
            return Views.Front() ?? throw new ScreenException("no page on screen");
        }

        /// <summary>Finds on the main thread what to do (or fails with a ScreenException), then does it there and waits until idle.</summary>
        static void Touch(Func<Action> find)
        {
            if (Phone.ProcessEnded) throw new ScreenException("the app is not running");
            ScreenException failed = null;
            Phone.Run(() =>
            {
                Action act;
                try
                {
                    act = find();
                }
                catch (ScreenException e)
                {
                    failed = e;
                    return;
                }
                act();
            });
            if (failed != null) throw failed;
        }

        static T OnMain<T>(Func<T> func)
        {
            T result = default;
            Phone.Send(() => result = func());
            return result;
        }

        /// <summary>Exact text first, then ignoring case, then containing the text (ignoring case).</summary>
        static T Match<T>(IList<T> candidates, Func<T, string> text, string wanted)
        {
            wanted = wanted.Trim();
            foreach (var comparison in new Func<string, bool>[]
            {
                s => s == wanted,
                s => string.Equals(s.Trim(), wanted, StringComparison.OrdinalIgnoreCase),
                s => s.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0,
            })
            {
                foreach (var candidate in candidates)
                {
                    var s = text(candidate);
                    if (s != null && comparison(s)) return candidate;
                }
            }
            return default;
        }

        /// <summary>A view of that kind by its text, or by order among them ("1" is the first).</summary>
        static Node Find(string field, string kind)
        {
            var nodes = Views.Collect(Front()).Where(n => n.Kind == kind).ToList();
            var found = Match(nodes, n => n.Text, field);
            if (found == null && int.TryParse(field, out var order) && order >= 1 && order <= nodes.Count) found = nodes[order - 1];
            return found ?? throw new ScreenException("no " + kind + " \"" + field + "\" on screen");
        }

        /// <summary>
        /// A view of those kinds by order ("1"...), by its own text, or the one nearest to the label with this text:
        /// in the same list row or layout first, then the nearest in screen order.
        /// </summary>
        static Node Near(string text, params string[] kinds)
        {
            var nodes = Views.Collect(Front());
            var targets = nodes.Where(n => kinds.Contains(n.Kind)).ToList();
            if (int.TryParse(text, out var order) && order >= 1 && order <= targets.Count) return targets[order - 1];
            var own = Match(targets, n => n.Text, text);
            if (own != null) return own;
            var label = Match(nodes.Where(n => !kinds.Contains(n.Kind) && n.Text != null).ToList(), n => n.Text, text)
                        ?? throw new ScreenException("no \"" + text + "\" on screen");
            var at = nodes.IndexOf(label);
            var best = targets.OrderByDescending(t => t.Row != null && t.Row == label.Row ? 1 : 0)
                              .ThenByDescending(t => Shared(t.Element, label.Element))
                              .ThenBy(t => Math.Abs(nodes.IndexOf(t) - at))
                              .FirstOrDefault();
            return best ?? throw new ScreenException("nothing to set next to \"" + text + "\"");
        }

        /// <summary>How deep the closest common ancestor of two elements is.</summary>
        static int Shared(Element a, Element b)
        {
            var up = new List<Element>();
            for (var e = a; e != null; e = e.Parent) up.Add(e);
            for (var e = b; e != null; e = e.Parent)
            {
                var i = up.IndexOf(e);
                if (i >= 0)
                {
                    int depth = 0;
                    for (var p = e; p != null; p = p.Parent) depth++;
                    return depth;
                }
            }
            return 0;
        }

        /// <summary>What a tap on this view does: a button's click, a tap gesture on it or a parent, a switch's flip; inside a list row, else the row.</summary>
        static Action TapAction(Node node)
        {
            if (node.Kind == "row" || node.Kind == "group") return null;
            var view = node.Element as VisualElement;
            if (view == null) return null;
            switch (view)
            {
                case Button button:
                    return button.SendClicked;
                case Entry _:
                case Editor _:
                case SearchBar _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    return () => Views.Focus(view);
            }
            for (Element e = view; e is View v && !(e is Page); e = e.Parent)
            {
                var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    return () => tap.SendTapped(v);
                }
            }
            return node.Row != null ? TapRow(node.Row) : null;
        }

        static Action TapRow(Node row)
        {
            return () =>
            {
                var controller = (IListViewController)row.List;
                if (row.Group >= 0) controller.NotifyRowTapped(row.Group, row.Index, row.Cell);
                else controller.NotifyRowTapped(row.Index, row.Cell);
            };
        }
    }

    /// <summary>A touch found nothing to act on (the app itself did nothing).</summary>
    public class ScreenException : Exception
    {
        public ScreenException(string message) : base(message)
        {
        }
    }
}
