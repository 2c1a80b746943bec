// Stand-in for the user's finger on the phone: touches, typing, picking and the Back key, sent to
// the app as Android's renderers would send them; each waits until the app is idle again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Headless
{
    public sealed class Driver
    {
        readonly List<Exception> crashes = new List<Exception>();
        readonly List<string> shown = new List<string>();

        internal Driver(UiLoop loop)
        {
            Loop = loop;
            loop.Crashed += e =>
            {
                lock (crashes) crashes.Add(e);
                Phone.Show("[crash] " + e.GetType().Name + ": " + e.Message);
            };
            Phone.Shown += OnShown;
        }

        internal UiLoop Loop { get; }

        internal global::Android.App.Activity Activity { get; set; }

        /// <summary>How long a step may keep the app busy.</summary>
        public TimeSpan Timeout { get; } = TimeSpan.FromSeconds(30);

        /// <summary>Whether an exception the app did not catch fails the next step (tests) or is only shown (text screen).</summary>
        public bool ThrowOnCrash { get; set; } = true;

        public Application App => Renderer.Current?.App;

        /// <summary>The page on top, the innermost one shown.</summary>
        public Page CurrentPage => OnUi(() => Renderer.Current.ShownPages().LastOrDefault());

        /// <summary>Open alerts, action sheets and prompts, the top one last.</summary>
        public IReadOnlyList<Dialog> Alerts => OnUi(() => Renderer.Current.Dialogs.ToList());

        /// <summary>What the device showed besides the page: opened links, shares, vibrations, crashes.</summary>
        public IReadOnlyList<string> Shown
        {
            get { lock (shown) return shown.ToList(); }
        }

        public string Screen() => OnUi(() => new Screen(Renderer.Current).ToString());

        /// <summary>The element on the screen with this x:Name, else this text, else of this kind
        /// ("button", "image"); "NAME#2" is the second of them.</summary>
        public T Find<T>(string target) where T : Element => (T)OnUi(() => FindItem(target).Element);

        public void Tap(string target) => Do(() =>
        {
            var item = FindItem(target);
            switch (item.Kind)
            {
                case "tab":
                    ((MultiPage<Page>)item.Owner).CurrentPage = (Page)item.Element;
                    return;
                case "span (tap)":
                    foreach (var gesture in ((Span)item.Element).GestureRecognizers.OfType<TapGestureRecognizer>())
                        gesture.SendTapped((View)item.Owner);
                    return;
                case "toolbaritem":
                case "menuitem":
                    var menu = (IMenuItemController)item.Element;
                    if (menu.IsEnabled)
                        menu.Activate();
                    return;
            }
            // A tap reaches its element by name, with no layout or hit test. An element that is
            // off-screen, scrolled away, covered or InputTransparent is therefore tapped all the
            // same, where a finger on a phone would miss it.
            for (var element = item.Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled)
                    throw new InvalidOperationException("\"" + target + "\" is disabled.");
                switch (element)
                {
                    case Button button:
                        button.SendClicked();
                        return;
                    case ImageButton button:
                        button.SendClicked();
                        return;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return;
                    case InputView _:
                    case Picker _:
                    case DatePicker _:
                    case TimePicker _:
                        ((VisualElement)element).Focus();
                        return;
                    case Cell cell when cell.Parent is ListView list:
                        if (cell.IsEnabled)
                            TapRow(list, cell);
                        return;
                }
                if (element is View view)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == 1).ToList();
                    foreach (var gesture in taps)
                        gesture.SendTapped(view);
                    if (taps.Count > 0)
                        return;
                }
            }
            // A finger on an element with no handler for a tap sees nothing happen; here the step
            // throws instead.
            throw new InvalidOperationException("Tapping \"" + target + "\" does nothing.");
        });

        public void Type(string name, string text) => Do(() =>
        {
            var input = FindItem(name).Element as InputView ?? throw new ArgumentException("\"" + name + "\" is not a text field.");
            if (!input.IsEnabled || input.IsReadOnly)
                return;
            input.Focus();
            // The whole text is set in one assignment, which replaces what the field held, so
            // TextChanged fires once. A keyboard instead changes the text key by key at the
            // cursor.
            input.Text = input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
        });

        /// <summary>Picks a picker's item by its text, a date ("2024-05-31") or a time ("19:30").</summary>
        public void Pick(string name, string value) => Do(() =>
        {
            var element = (VisualElement)FindItem(name).Element;
            if (!element.IsEnabled)
                return;
            element.Focus();
            switch (element)
            {
                case Picker picker:
                    var index = picker.Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                    picker.SelectedIndex = index >= 0 ? index : throw new ArgumentException("\"" + value + "\" is not in " + name + ".");
                    break;
                case DatePicker date:
                    var day = DateTime.Parse(value, CultureInfo.InvariantCulture).Date;
                    // A date outside the range throws here, whereas Android's date dialog keeps
                    // the choice between MinimumDate and MaximumDate.
                    date.Date = day >= date.MinimumDate && day <= date.MaximumDate ? day : throw new ArgumentException(value + " is out of " + name + "'s range.");
                    break;
                case TimePicker time:
                    time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new ArgumentException("\"" + name + "\" is not a picker.");
            }
            element.Unfocus();
        });

        /// <summary>Taps row N of a list (row N of group G if grouped).</summary>
        public void Select(string name, int row, int group = 0) => Do(() =>
        {
            var list = FindItem(name).Element as ListView ?? throw new ArgumentException("\"" + name + "\" is not a list.");
            ITemplatedItemsList<Cell> rows = list.TemplatedItems;
            rows = list.IsGroupingEnabled ? rows.GetGroup(group) : rows;
            if (row < 0 || row >= rows.Count)
                throw new ArgumentException(name + " has no row " + row + ".");
            // Any row can be tapped without scrolling it into view, because rows come from
            // TemplatedItems rather than from those a phone's list has on screen.
            TapRow(list, rows[row]);
        });

        /// <summary>Pulls a list down, as a finger does to refresh it.</summary>
        public void Pull(string name) => Do(() =>
        {
            var list = FindItem(name).Element as ListView ?? throw new ArgumentException("\"" + name + "\" is not a list.");
            if (list.IsPullToRefreshEnabled && list.IsEnabled)
                ((IListViewController)list).SendRefreshing();
        });

        /// <summary>Answers the top alert or action sheet with one of its choices, or types a prompt's answer and accepts it.</summary>
        public void Answer(string text) => Do(() => Renderer.Current.Answer(text));

        public void Back() => Do(() => Activity.OnBackPressed());

        /// <summary>Waits until the app has nothing left to do but wait for the user.</summary>
        public void WaitIdle()
        {
            if (!Loop.WaitIdle(Timeout))
                throw new TimeoutException("The app is still busy after " + Timeout.TotalSeconds + "s: " + string.Join(", ", AsyncWork.Watch.Working()) + ".");
            Exception crash;
            lock (crashes)
            {
                crash = crashes.FirstOrDefault();
                crashes.Clear();
            }
            if (crash != null && ThrowOnCrash)
                throw new InvalidOperationException("The app crashed: " + crash.Message, crash);
        }

        /// <summary>Runs an async step on the UI thread and waits for it and for the app to finish.</summary>
        public void Run(Func<Task> step) => Run(async () =>
        {
            await step();
            return true;
        });

        public T Run<T>(Func<Task<T>> step)
        {
            Task<T> task = null;
            Loop.Send(_ => task = step(), null);
            var end = DateTime.UtcNow + Timeout;
            while (!task.IsCompleted)
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The step is still running after " + Timeout.TotalSeconds + "s.");
                Thread.Sleep(5);
            }
            WaitIdle();
            return task.GetAwaiter().GetResult();
        }

        /// <summary>One command of the text screen: tap, type, pick, select, pull, answer, back, screen.</summary>
        public void Execute(string command)
        {
            var verb = Next(ref command);
            switch (verb)
            {
                case "tap":
                    Tap(command);
                    break;
                case "type":
                    Type(Next(ref command), command);
                    break;
                case "pick":
                    Pick(Next(ref command), command);
                    break;
                case "select":
                    var name = Next(ref command);
                    var at = command.Split('.');
                    if (at.Length == 2) Select(name, int.Parse(at[1]), int.Parse(at[0]));
                    else Select(name, int.Parse(command));
                    break;
                case "pull":
                    Pull(command);
                    break;
                case "answer":
                    Answer(command);
                    break;
                case "back":
                    Back();
                    break;
                case "screen":
                    WaitIdle();
                    break;
                default:
                    throw new ArgumentException("Commands: tap NAME|TEXT, type NAME TEXT, pick NAME VALUE, select NAME N, pull NAME, answer TEXT, back, screen, quit.");
            }
        }

        internal void Detach() => Phone.Shown -= OnShown;

        void OnShown(string line)
        {
            lock (shown) shown.Add(line);
        }

        // The first word of the command, or a "quoted" one; the rest stays in command.
        static string Next(ref string command)
        {
            command = command.TrimStart();
            int end;
            string word;
            if (command.StartsWith("\""))
            {
                end = command.IndexOf('"', 1);
                end = end < 0 ? command.Length : end + 1;
                word = command.Substring(1, Math.Max(0, end - 2));
            }
            else
            {
                end = command.IndexOf(' ');
                end = end < 0 ? command.Length : end;
                word = command.Substring(0, end);
            }
            command = command.Substring(end).Trim();
            return word;
        }

        void Do(Action action)
        {
            Loop.Send(_ => action(), null);
            WaitIdle();
        }

        T OnUi<T>(Func<T> read)
        {
            T value = default;
            Loop.Send(_ => value = read(), null);
            return value;
        }

        static void TapRow(ListView list, Cell cell)
        {
            ITemplatedItemsList<Cell> rows = list.TemplatedItems;
            for (var g = 0; g < (list.IsGroupingEnabled ? rows.Count : 1); g++)
            {
                var index = list.IsGroupingEnabled ? rows.GetGroup(g).IndexOf(cell) : rows.IndexOf(cell);
                if (index >= 0)
                {
                    ((IListViewController)list).NotifyRowTapped(g, index, cell);
                    return;
                }
            }
        }

        static ScreenItem FindItem(string target)
        {
            var nth = 1;
            var hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out var n))
            {
                nth = n;
                target = target.Substring(0, hash);
            }
            var items = new Screen(Renderer.Current).Items.Where(i => i.Element != null && i.Kind != "page").ToList();
            var found = items.Where(i => string.Equals(i.Name, target, StringComparison.OrdinalIgnoreCase)).ToList();
            if (found.Count == 0)
                found = items.Where(i => string.Equals(i.Text?.Trim(), target.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (found.Count == 0)
                found = items.Where(i => string.Equals(i.Kind.Replace(" (tap)", ""), target, StringComparison.OrdinalIgnoreCase)).ToList();
            if (found.Count < nth)
                throw new ArgumentException("No \"" + target + "\"" + (nth > 1 ? " #" + nth : "") + " on the screen.");
            return found[nth - 1];
        }
    }
}
