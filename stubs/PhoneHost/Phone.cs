// Stand-in for the phone (a Xamarin.Forms platform head): installs the platform services, starts the
// app, shows its screen as text and plays a user's taps, typing, back button, app switching and pushes.
// Usable in-process (tests) or through Program's command loop. One phone at a time per process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Switch = Xamarin.Forms.Switch;

namespace PhoneHost
{
    public sealed class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    public sealed class PhoneOptions
    {
        /// <summary>Device storage (XDG_DATA_HOME, the app's LocalApplicationData); kept between runs.</summary>
        public string DataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".brabebex-phone");

        /// <summary>The phone's language and region.</summary>
        public string Culture { get; set; } = "en-GB";

        /// <summary>Show trace lines of every category, not only "Device".</summary>
        public bool Verbose { get; set; }

        /// <summary>How long nothing must happen before the app counts as idle.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(300);

        /// <summary>The same while an async void handler (e.g. an OnAppearing load) has not finished.</summary>
        public TimeSpan BusySettle { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>The longest a command waits for the app to go idle.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Makes the app (default: Platform.CreateApp).</summary>
        public Func<Application> CreateApp { get; set; } = Platform.CreateApp;

        /// <summary>Hands a push notification's data to the app (default: Platform.DeliverPush).</summary>
        public Action<IDictionary<string, string>> DeliverPush { get; set; } = Platform.DeliverPush;
    }

    public sealed class Phone : IDisposable
    {
        static int activeRequests;
        static MeterListener httpListener;
        readonly List<string> deviceLog = new List<string>();
        readonly List<string> otherLog = new List<string>();
        readonly List<object> dialogs = new List<object>();
        readonly ModalNavigation modals = new ModalNavigation();
        readonly ConditionalWeakTable<VisualElement, object> hooked = new ConditionalWeakTable<VisualElement, object>();
        readonly ConditionalWeakTable<Cell, object> appeared = new ConditionalWeakTable<Cell, object>();
        readonly PhoneTraceListener traceListener;
        List<Page> shown = new List<Page>();
        VisualElement focused;
        int deviceMark, otherMark, crashMark;
        static bool logging;
        string busy;

        public Phone(PhoneOptions options = null)
        {
            Options = options ?? new PhoneOptions();
            traceListener = new PhoneTraceListener(this);
        }

        /// <summary>The running phone (what the platform implementations report to).</summary>
        public static Phone Current { get; private set; }

        public PhoneOptions Options { get; }

        public MainLoop MainLoop { get; private set; }

        public Application App { get; private set; }

        /// <summary>The app was sent to the background (sleep, or back out of its first page).</summary>
        public bool InBackground { get; private set; }

        /// <summary>Every line recorded with Trace category "Device" since the start.</summary>
        public IReadOnlyList<string> DeviceLog
        {
            get { lock (deviceLog) return deviceLog.ToList(); }
        }

        /// <summary>What the app threw on the main thread (a phone would have crashed).</summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>The text of the platform's busy indicator, or null when hidden.</summary>
        public string Busy
        {
            get => busy;
            set => busy = value;
        }

        /// <summary>Installs the platform, creates the app, starts it and waits until it is idle.</summary>
        public string Start()
        {
            if (Current != null && Current != this)
                throw new InvalidOperationException("Another phone is running in this process; dispose it first.");
            if (MainLoop != null)
                throw new InvalidOperationException("The phone has already started.");
            Current = this;
            Directory.CreateDirectory(Options.DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Options.DataFolder);
            StartHttpCount();
            Trace.Listeners.Add(traceListener);
            MainLoop = new MainLoop { AfterWork = Reconcile, Crashed = Crash };
            MainLoop.Invoke(() =>
            {
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(Options.Culture);
                var storage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrabeBex", ".forms");
                Device.PlatformServices = new PlatformServices(MainLoop, storage, () => MainLoop.Enqueue(ToBackground));
                DependencyService.RegisterSingleton<IDeserializer>(new PropertyStore(Path.Combine(storage, "PropertyStore.forms")));
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(Array.Empty<string>());
                if (!logging)
                    Log.Listeners.Add(new DelegateLogListener((category, message) => Trace.WriteLine(message, "Forms " + category)));
                logging = true;
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
                Platform.RegisterServices(this);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => dialogs.Add(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => dialogs.Add(args));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => dialogs.Add(args));
            });
            MainLoop.Invoke(() =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAllAsync(false);
                App = Options.CreateApp();
                App.NavigationProxy.Inner = modals;
                App.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                        modals.Clear();
                };
                App.DescendantAdded += (sender, e) => Hook(e.Element as VisualElement);
                App.SendStart();
            });
            return Settled();
        }

        /// <summary>Taps what the screen shows by that text (button, tappable label/frame/image, list row, tab,
        /// toolbar item, "menu"), or by "#name" (x:Name / StyleId / AutomationId).</summary>
        public string Tap(string target) => Act(() =>
        {
            NoDialog();
            var nodes = Read();
            var named = target.StartsWith("#") && !nodes.Any(n => n.Tap != null && n.Names.Contains(target)) ? ByName(target.Substring(1)) : null;
            if (named != null)
            {
                var reader = new ScreenReader(Hook);
                reader.ReadView(named);
                (reader.Nodes.FirstOrDefault(n => n.Tap != null) ?? throw new PhoneException($"'{target}' does not react to taps")).Tap();
                return;
            }
            Find(nodes, target, n => n.Tap != null).Tap();
        });

        /// <summary>Focuses the entry named by its label, placeholder or #name and types the text (one key at a
        /// time); enter then presses the keyboard's return key.</summary>
        public string Type(string target, string text, bool enter = false) => Act(() =>
        {
            NoDialog();
            var input = Find(Read(), target, n => n.Element is InputView || n.Element is SearchBar).Element as VisualElement;
            TypeInto(input, text, enter, clear: true);
        });

        /// <summary>Types into the entry that has the focus, like the keyboard does.</summary>
        public string Keys(string text, bool enter = false) => Act(() =>
        {
            NoDialog();
            TypeInto(focused ?? throw new PhoneException("no entry has the focus"), text, enter, clear: false);
        });

        /// <summary>Presses the keyboard's return key in the focused entry.</summary>
        public string Enter() => Keys("", enter: true);

        /// <summary>Chooses an item in a picker named by its title, label or #name.</summary>
        public string Pick(string picker, string item) => Act(() =>
        {
            NoDialog();
            var p = Find(Read(), picker, n => n.Element is Picker).Element as Picker;
            if (!p.IsEnabled)
                throw new PhoneException($"'{picker}' is disabled");
            var index = Match(p.Items, item);
            if (index < 0)
                throw new PhoneException($"'{item}' is not in the picker: {string.Join(" | ", p.Items)}");
            Focus(p);
            p.SelectedIndex = index;
            Focus(p, false);
        });

        /// <summary>Flips a switch or check box named by the label before it or #name.</summary>
        public string Toggle(string target) => Act(() =>
        {
            NoDialog();
            switch (Find(Read(), target, n => n.Element is Switch || n.Element is CheckBox).Element)
            {
                case Switch s when Usable(s): s.IsToggled = !s.IsToggled; break;
                case CheckBox c when Usable(c): c.IsChecked = !c.IsChecked; break;
                default: throw new PhoneException($"'{target}' is disabled");
            }
        });

        /// <summary>Presses a button of the alert / action sheet on top (for a prompt: the text typed, then OK).</summary>
        public string Answer(string button) => Act(() =>
        {
            var dialog = dialogs.LastOrDefault() ?? throw new PhoneException("no alert is open");
            switch (dialog)
            {
                case AlertArguments alert:
                    var buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToList();
                    var index = Match(buttons, button);
                    if (index < 0)
                        throw new PhoneException($"the alert has no '{button}': {string.Join(" | ", buttons)}");
                    Close(dialog, () => alert.SetResult(buttons[index] == alert.Accept));
                    break;
                case ActionSheetArguments sheet:
                    var choices = sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).ToList();
                    var choice = Match(choices, button);
                    if (choice < 0)
                        throw new PhoneException($"the action sheet has no '{button}': {string.Join(" | ", choices)}");
                    Close(dialog, () => sheet.SetResult(choices[choice]));
                    break;
                case PromptArguments prompt:
                    Close(dialog, () => prompt.SetResult(string.Equals(button, prompt.Cancel, StringComparison.OrdinalIgnoreCase) ? null : button));
                    break;
            }
        });

        /// <summary>The hardware back button: closes an alert, a popup (unless it refuses), the modal page or the
        /// navigation page's top page (pages may refuse through OnBackButtonPressed); on the first page it leaves the app.</summary>
        public string Back() => Act(() =>
        {
            if (dialogs.LastOrDefault() is object dialog)
            {
                Close(dialog, () =>
                {
                    if (dialog is AlertArguments alert) alert.SetResult(false);
                    else if (dialog is ActionSheetArguments sheet) sheet.SetResult(null);
                    else ((PromptArguments)dialog).SetResult(null);
                });
                return;
            }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                // A popup closes unless it handles back itself (Page's own handling would pop a modal page).
                var own = popup.GetType().GetMethod("OnBackButtonPressed", BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType != typeof(Page);
                if (!own || !popup.SendBackButtonPressed())
                    _ = PopupNavigation.Instance.PopAsync();
                return;
            }
            var root = modals.Top ?? App.MainPage;
            var chain = new List<Page>();
            Chain(root, chain);
            // An open flyout menu (drawer) is closed by the platform first.
            if (chain.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented) is FlyoutPage drawer)
                drawer.IsPresented = false;
            else if (root == null || !root.SendBackButtonPressed())
                ToBackground();
        }, foreground: true);

        /// <summary>The user switches to another app.</summary>
        public string Sleep() => Act(ToBackground);

        /// <summary>The user comes back to the app.</summary>
        public string Resume() => Act(() =>
        {
            if (!InBackground)
                throw new PhoneException("the app is already in front");
            InBackground = false;
            App.SendResume();
        }, foreground: false);

        /// <summary>Delivers a push notification (a JSON object of its data) as the platform's push service does.</summary>
        public string Push(string json)
        {
            Dictionary<string, string> data;
            try
            {
                using (var doc = JsonDocument.Parse(json))
                    data = doc.RootElement.EnumerateObject().ToDictionary(p => p.Name,
                        p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException)
            {
                throw new PhoneException("push wants a JSON object: " + ex.Message);
            }
            return Push(data);
        }

        public string Push(IDictionary<string, string> data)
        {
            Started();
            // The push service calls in on a thread of its own; what async code started there throws is a crash.
            Task.Run(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BackgroundContext(Crash));
                try { Options.DeliverPush(data); }
                catch (Exception ex) { Crash(ex); }
                finally { SynchronizationContext.SetSynchronizationContext(null); }
            }).GetAwaiter().GetResult();
            return Settled();
        }

        /// <summary>The screen as text (does not advance the "new device lines" mark).</summary>
        public string Screen()
        {
            Started();
            return MainLoop.Invoke(() => Render(Read()));
        }

        /// <summary>Waits until the main thread has no work, no request is out and nothing happened for a settle time.</summary>
        public bool WaitIdle(TimeSpan? max = null)
        {
            Started();
            if (MainLoop.IsMainThread)
                throw new InvalidOperationException("WaitIdle cannot be called on the phone's main thread.");
            var watch = Stopwatch.StartNew();
            var limit = max ?? Options.MaxWait;
            while (watch.Elapsed < limit)
            {
                if (IsIdle())
                    return true;
                Thread.Sleep(15);
            }
            return false;
        }

        /// <summary>Waits until the screen satisfies the predicate; returns that screen or throws TimeoutException with the last one.</summary>
        public string WaitUntil(Func<string, bool> predicate, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                WaitIdle(timeout - watch.Elapsed > TimeSpan.Zero ? timeout - watch.Elapsed : TimeSpan.Zero);
                var screen = Screen();
                if (predicate(screen))
                    return Output();
                if (watch.Elapsed >= timeout)
                    throw new TimeoutException("The screen did not get there in time:\n" + screen);
                Thread.Sleep(50);
            }
        }

        /// <summary>Runs one command line (see Program); returns what to print, or null for quit.</summary>
        public string Run(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "": return null;
                case "quit": case "exit": return null;
                case "screen": return Output();
                case "tap": return Tap(Need(rest));
                case "type": return TwoArgs(rest, typeof(InputView), (a, b) => Type(a, b));
                case "keys": return Keys(rest);
                case "enter": return Enter();
                case "pick": return TwoArgs(rest, typeof(Picker), Pick);
                case "toggle": return Toggle(Need(rest));
                case "answer": return Answer(Need(rest));
                case "back": return Back();
                case "sleep": return Sleep();
                case "resume": return Resume();
                case "push": return Push(Need(rest));
                case "wait":
                    var seconds = 30;
                    var parts = rest.Split(' ');
                    if (parts.Length > 1 && int.TryParse(parts[parts.Length - 1], out var s))
                    {
                        seconds = s;
                        rest = string.Join(" ", parts.Take(parts.Length - 1));
                    }
                    try { return WaitUntil(screen => screen.IndexOf(Need(rest), StringComparison.OrdinalIgnoreCase) >= 0, TimeSpan.FromSeconds(seconds)); }
                    catch (TimeoutException) { throw new PhoneException($"'{rest}' did not show within {seconds} s"); }
                default: throw new PhoneException($"unknown command '{verb}'");
            }
        }

        public void Dispose()
        {
            if (MainLoop != null)
            {
                try { MainLoop.Invoke(() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName)); } catch { }
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                MainLoop.Dispose();
            }
            Trace.Listeners.Remove(traceListener);
            if (Current == this)
                Current = null;
        }

        // --- what the platform does on its own -------------------------------------------------------

        internal void Record(string category, string message)
        {
            if (category == "Device")
                lock (deviceLog) deviceLog.Add(message);
            else
                lock (otherLog) otherLog.Add(string.IsNullOrEmpty(category) ? message : category + ": " + message);
        }

        void Crash(Exception ex)
        {
            lock (Crashes) Crashes.Add(ex);
            Trace.WriteLine(ex.ToString(), "Crash");
        }

        // After every piece of main-thread work: pages that came on screen appear, pages that left disappear,
        // and the shown page is laid out to the screen, as the platform's renderers do.
        void Reconcile()
        {
            if (App == null || InBackground)
                return;
            var now = new List<Page>();
            Chain(modals.Top ?? App.MainPage, now);
            foreach (var page in Enumerable.Reverse(shown).Where(p => !now.Contains(p)).ToList())
                page.SendDisappearing();
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            foreach (var page in now.Append(popup).Where(p => p != null && !shown.Contains(p)))
            {
                Hook(page);
                foreach (var element in page.Descendants())
                    Hook(element as VisualElement);
            }
            shown = now;
            foreach (var page in now)
                page.SendAppearing();
            foreach (var page in now.Append(popup).OfType<ContentPage>())
                RowsAppear(page);
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            foreach (var page in new[] { now.FirstOrDefault(), popup })
                if (page != null && page.Bounds != screen)
                {
                    try { page.Layout(screen); }
                    catch (Exception ex) { Trace.WriteLine("layout failed: " + ex.Message, "Forms"); }
                }
        }

        // The screen has room for every row of a shown list (the screen text lists them all), so each row
        // appears once, as the list's renderer reports rows scrolled into view (ItemAppearing).
        void RowsAppear(ContentPage page)
        {
            foreach (var list in page.Descendants().OfType<ListView>().Where(l => !l.IsGroupingEnabled && Shown(l)).ToList())
            {
                var cells = (ITemplatedItemsList<Cell>)list.TemplatedItems;
                foreach (var cell in Enumerable.Range(0, cells.Count).Select(i => cells[i]).ToList())
                {
                    if (appeared.TryGetValue(cell, out _))
                        continue;
                    appeared.Add(cell, null);
                    list.SendCellAppearing(cell);
                }
            }
        }

        static void Chain(Page page, List<Page> pages)
        {
            if (page == null)
                return;
            pages.Add(page);
            switch (page)
            {
                case NavigationPage nav: Chain(nav.CurrentPage, pages); break;
                case TabbedPage tabs: Chain(tabs.CurrentPage, pages); break;
                case CarouselPage carousel: Chain(carousel.CurrentPage, pages); break;
                case FlyoutPage flyout:
                    if (flyout.IsPresented)
                        Chain(flyout.Flyout, pages);
                    Chain(flyout.Detail, pages);
                    break;
            }
        }

        // A view the platform has drawn: it is platform-enabled (pages then send their alerts), and the
        // platform focuses what asks for the focus (Entry.Focus()) and tells the view it has it.
        void Hook(VisualElement element)
        {
            if (element == null || hooked.TryGetValue(element, out _))
                return;
            hooked.Add(element, null);
            element.IsPlatformEnabled = true;
            element.FocusChangeRequested += (sender, e) =>
            {
                var view = (VisualElement)sender;
                if (!(view is InputView || view is SearchBar || view is Picker || view is DatePicker || view is TimePicker) || !view.IsEnabled || !Shown(view) || !OnScreen(view))
                    return;
                Focus(view, e.Focus);
                e.Result = true;
            };
        }

        /// <summary>The keyboard goes away: the focused entry loses the focus.</summary>
        public void DismissKeyboard()
        {
            if (focused != null)
                MainLoop.Invoke(() => { if (focused != null) Focus(focused, false); });
        }

        // A page that left the screen has no platform views left to take the focus.
        bool OnScreen(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element is Page page && (shown.Contains(page) || PopupNavigation.Instance.PopupStack.Contains(page)))
                    return true;
            return false;
        }

        // A disabled layout takes the touches meant for the views in it (as the platform's renderers do).
        static bool Usable(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element is VisualElement v && !v.IsEnabled)
                    return false;
            return true;
        }

        static bool Shown(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        void Focus(VisualElement view, bool focus = true)
        {
            if (focus && focused != null && focused != view)
                Focus(focused, false);
            if (focus)
                focused = view;
            else if (focused == view)
                focused = null;
            if (view.IsFocused != focus)
                ((IVisualElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focus);
        }

        void ToBackground()
        {
            if (InBackground)
                return;
            App.SendSleep();
            InBackground = true;
        }

        bool IsIdle()
        {
            // A shown busy indicator means the app is still loading.
            if (MainLoop.HasWork || Volatile.Read(ref activeRequests) > 0 || (Busy != null && dialogs.Count == 0))
                return false;
            var settle = MainLoop.Operations > 0 && dialogs.Count == 0 ? Options.BusySettle : Options.Settle;
            return MainLoop.QuietFor >= settle.TotalMilliseconds;
        }

        // .NET counts the HTTP requests in flight (HttpClient, and WebRequest which runs on it).
        static void StartHttpCount()
        {
            if (httpListener != null)
                return;
            httpListener = new MeterListener
            {
                InstrumentPublished = (instrument, listener) =>
                {
                    if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                        listener.EnableMeasurementEvents(instrument);
                }
            };
            httpListener.SetMeasurementEventCallback<long>((instrument, value, tags, state) => Interlocked.Add(ref activeRequests, (int)value));
            httpListener.Start();
        }

        // --- commands ---------------------------------------------------------------------------------

        void Started()
        {
            if (MainLoop == null)
                throw new InvalidOperationException("Start the phone first.");
        }

        string Act(Action action, bool foreground = true)
        {
            Started();
            MainLoop.Invoke(() =>
            {
                if (foreground && InBackground)
                    throw new PhoneException("the app is in the background (resume it)");
                try
                {
                    action();
                }
                catch (Exception ex) when (!(ex is PhoneException))
                {
                    Crash(ex);
                }
            });
            return Settled();
        }

        void NoDialog()
        {
            if (dialogs.Count > 0)
                throw new PhoneException("an alert is open (answer it or press back)");
        }

        void Close(object dialog, Action result)
        {
            dialogs.Remove(dialog);
            result();
        }

        // x:Name looked up in the name scopes of the pages on screen (for views whose StyleId is not their name).
        View ByName(string name)
        {
            var pages = new List<Page>();
            Chain(modals.Top ?? App.MainPage, pages);
            pages.AddRange(PopupNavigation.Instance.PopupStack);
            return pages.Select(p => p.FindByName(name) as View).LastOrDefault(v => v != null && Shown(v));
        }

        List<Node> Read()
        {
            var reader = new ScreenReader(Hook);
            if (App == null)
                return reader.Nodes;
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                reader.ReadPage(popup);
                var outside = new Node { Kind = NodeKind.Button, Element = popup, Hidden = true, Chrome = true, Tap = popup.SendBackgroundClick };
                outside.Names.Add("background");
                reader.Nodes.Add(outside);
            }
            else if ((modals.Top ?? App.MainPage) is Page page)
                reader.ReadPage(page);
            return reader.Nodes;
        }

        string Render(List<Node> nodes)
        {
            var text = new StringBuilder();
            if (InBackground)
                text.AppendLine("(app in background)");
            else
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    text.AppendLine("[popup]");
                foreach (var node in nodes.Where(n => !n.Hidden && n.Line != null))
                    text.AppendLine(node.Line);
                var busyText = busy ?? (shown.Any(p => p.IsBusy) ? "" : null);
                if (busyText != null)
                    text.AppendLine(("[busy] " + busyText).TrimEnd());
                switch (dialogs.LastOrDefault())
                {
                    case AlertArguments alert:
                        text.AppendLine($"[alert] {alert.Title}");
                        if (!string.IsNullOrEmpty(alert.Message))
                            text.AppendLine("  " + alert.Message);
                        text.AppendLine("  " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
                        break;
                    case ActionSheetArguments sheet:
                        text.AppendLine($"[choose] {sheet.Title}");
                        text.AppendLine("  " + string.Join(" ", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).Select(b => $"[{b}]")));
                        break;
                    case PromptArguments prompt:
                        text.AppendLine($"[prompt] {prompt.Title}");
                        text.AppendLine($"  {prompt.Message} \"{prompt.Placeholder}\" [{prompt.Accept}] [{prompt.Cancel}]");
                        break;
                }
                if (dialogs.Count > 1)
                    text.AppendLine($"  (+{dialogs.Count - 1} more alerts under it)");
            }
            lock (deviceLog)
                foreach (var line in deviceLog.Skip(deviceMark))
                    text.AppendLine("device: " + line);
            lock (Crashes)
                foreach (var ex in Crashes.Skip(crashMark))
                    text.AppendLine($"crash: {ex.GetType().Name}: {ex.Message}");
            if (Options.Verbose)
                lock (otherLog)
                    foreach (var line in otherLog.Skip(otherMark))
                        text.AppendLine("trace: " + line);
            return text.ToString();
        }

        string Settled() => WaitIdle() ? Output() : Output() + $"(still working after {Options.MaxWait.TotalSeconds:0} s)\n";

        // The screen after a command, with the device lines recorded since the previous command's screen.
        string Output()
        {
            var screen = Screen();
            lock (deviceLog) deviceMark = deviceLog.Count;
            lock (otherLog) otherMark = otherLog.Count;
            lock (Crashes) crashMark = Crashes.Count;
            return screen;
        }

        void TypeInto(VisualElement view, string text, bool enter, bool clear)
        {
            if (!(view is InputView || view is SearchBar))
                throw new PhoneException("the focus is not on an entry");
            if (!view.IsEnabled || view is InputView ro && ro.IsReadOnly)
                throw new PhoneException("that entry is read-only");
            Focus(view);
            var input = view as InputView;
            var search = view as SearchBar;
            if (clear && !string.IsNullOrEmpty(input?.Text ?? search?.Text))
                MainLoop.Enqueue(() => { if (input != null) input.Text = ""; else search.Text = ""; });
            foreach (var key in text)
                MainLoop.Enqueue(() =>
                {
                    if (input != null)
                    {
                        if ((input.Text ?? "").Length < input.MaxLength)
                            input.Text += key;
                    }
                    else
                        search.Text += key;
                });
            if (enter)
                MainLoop.Enqueue(() =>
                {
                    if (view is Entry entry) entry.SendCompleted();
                    else if (view is Editor editor) editor.SendCompleted();
                    else ((ISearchBarController)search).OnSearchButtonPressed();
                });
        }

        static Node Find(List<Node> nodes, string query, Func<Node, bool> filter)
        {
            var candidates = nodes.Where(filter).OrderBy(n => n.Chrome).ToList();
            var wanted = Normal(query);
            var found = candidates.FirstOrDefault(n => n.Names.Any(name => Normal(name) == wanted))
                ?? (wanted.StartsWith("#") ? null : candidates.FirstOrDefault(n => n.Names.Any(name => Normal(name).Contains(wanted))));
            return found ?? throw new PhoneException($"nothing like '{query}' on the screen");
        }

        static int Match(IList<string> items, string wanted)
        {
            var w = Normal(wanted);
            var index = items.ToList().FindIndex(i => Normal(i) == w);
            return index >= 0 ? index : items.ToList().FindIndex(i => Normal(i).Contains(w));
        }

        static string Normal(string text) => string.Join(" ", (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();

        static string Need(string arg) => arg.Length > 0 ? arg : throw new PhoneException("that command needs an argument");

        // "type <field> <text>" / "pick <picker> <item>": the first part may be quoted; otherwise the longest
        // run of leading words that names something on the screen is the first part.
        string TwoArgs(string rest, Type kind, Func<string, string, string> command)
        {
            Need(rest);
            if (rest.StartsWith("\""))
            {
                var end = rest.IndexOf('"', 1);
                if (end < 0)
                    throw new PhoneException("unclosed quote");
                return command(rest.Substring(1, end - 1), rest.Substring(end + 1).Trim());
            }
            var words = rest.Split(' ');
            var nodes = MainLoop.Invoke(Read).Where(n => n.Element != null && kind.IsInstanceOfType(n.Element) || kind == typeof(InputView) && n.Element is SearchBar).ToList();
            for (var pass = 0; pass < 2; pass++)
                for (var take = words.Length - 1; take >= 1; take--)
                {
                    var first = Normal(string.Join(" ", words.Take(take)));
                    if (nodes.Any(n => n.Names.Any(name => pass == 0 ? Normal(name) == first : Normal(name).Contains(first))))
                        return command(string.Join(" ", words.Take(take)), string.Join(" ", words.Skip(take)));
                }
            return command(words[0], string.Join(" ", words.Skip(1)));
        }
    }

    /// <summary>A thread-pool context that reports what posted work throws instead of ending the process.</summary>
    sealed class BackgroundContext : SynchronizationContext
    {
        readonly Action<Exception> crashed;

        public BackgroundContext(Action<Exception> crashed) => this.crashed = crashed;

        public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ =>
        {
            SetSynchronizationContext(this);
            try { d(state); }
            catch (Exception ex) { crashed(ex); }
        });

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>Collects Trace lines: category "Device" is what the stand-ins report the device doing.</summary>
    sealed class PhoneTraceListener : TraceListener
    {
        readonly Phone phone;

        public PhoneTraceListener(Phone phone) => this.phone = phone;

        public override void Write(string message) => phone.Record(null, message);

        public override void WriteLine(string message) => phone.Record(null, message);

        public override void Write(string message, string category) => phone.Record(category, message);

        public override void WriteLine(string message, string category) => phone.Record(category, message);
    }
}
