/*
 * Plays the part of a phone platform for Xamarin.Forms, with no screen. The app runs on one
 * MainLoop thread, and Run and Drain pass shell commands to that thread. They then poll until the
 * main thread, the app's HTTP requests and its background work are quiet, and return the screen as
 * text. Unlike platform renderers, nothing is drawn. Appearing, platform enabling, focus and web
 * loading are done by polling in Settle and SyncShown, not by native views reacting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// The phone: sets Xamarin.Forms up headless on its own main thread, starts the real App with
    /// the phone's IoCSetup, does what a platform's renderers would (pages appear and disappear,
    /// alerts, action sheets and pickers are shown and answered, focus, taps) and keeps the shell's
    /// state. Run(command) carries out one shell command, waits until the app settles and returns
    /// what the phone then shows, as text. One host at a time per process (Forms is static).
    /// </summary>
    public sealed partial class PhoneHost : IDisposable
    {
        public const string AppFolderName = "Melnoza.BrinoTra";

        private static readonly object RunningGate = new object();
        private static readonly HttpClient WebViewClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(20) };
        private static PhoneHost _running;

        private readonly ConcurrentQueue<string> _events = new ConcurrentQueue<string>();
        private readonly object _dialogGate = new object();
        private readonly List<Dialog> _dialogs = new List<Dialog>();
        private readonly ConditionalWeakTable<VisualElement, object> _hooked = new ConditionalWeakTable<VisualElement, object>();
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> _cells = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();
        private readonly ConditionalWeakTable<WebView, string> _webLoaded = new ConditionalWeakTable<WebView, string>();
        private readonly ConditionalWeakTable<Page, object> _enabled = new ConditionalWeakTable<Page, object>();
        private List<Target> _targets = new List<Target>();
        private List<Page> _shown = new List<Page>();
        private string _lastScreen;
        private VisualElement _focused;
        private BackgroundWork _work;
        private IWebProxy _previousProxy;
        private bool _disposed;
        private string _busyReason;

        private PhoneHost(PhoneOptions options)
        {
            Options = options;
        }

        public PhoneOptions Options { get; }

        /// <summary>
        /// The phone's main thread.
        /// </summary>
        public MainLoop Loop { get; private set; }

        public App App { get; private set; }

        /// <summary>
        /// The app's data folder: its settings, its database.
        /// </summary>
        public string AppDataFolder { get; private set; }

        /// <summary>
        /// The screen printed at start.
        /// </summary>
        public string StartScreen { get; private set; }

        public bool QuitRequested { get; private set; }

        internal bool InBackground { get; private set; }

        internal PhoneDevice Device { get; private set; }

        internal PhoneAppVersion AppVersion { get; private set; }

        internal PhoneSQLite SQLite { get; private set; }

        internal PhoneKeyboardHelper KeyboardHelper { get; private set; }

        internal IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (_dialogGate)
                {
                    return _dialogs.ToList();
                }
            }
        }

        internal Dialog TopDialog
        {
            get
            {
                lock (_dialogGate)
                {
                    return _dialogs.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// Starts the phone and the app, waits until the first screen has settled (StartScreen).
        /// </summary>
        public static PhoneHost Start(PhoneOptions options = null)
        {
            var host = new PhoneHost(options ?? new PhoneOptions());
            lock (RunningGate)
            {
                if (_running != null && !_running._disposed)
                {
                    throw new InvalidOperationException("A phone is already running in this process; dispose it first.");
                }
                _running = host;
            }
            try
            {
                host.Boot();
            }
            catch
            {
                host.Dispose();
                throw;
            }
            return host;
        }

        private void Boot()
        {
            if (Options.DataFolder != null)
            {
                Directory.CreateDirectory(Options.DataFolder);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Options.DataFolder);
            }
            if (Options.UrlBase != null)
            {
                Environment.SetEnvironmentVariable("MELNOZA_URL_BASE", Options.UrlBase);
            }
            SetCulture(Options.Culture);

            AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), AppFolderName);
            if (Options.Reset && Directory.Exists(AppDataFolder))
            {
                Directory.Delete(AppDataFolder, true);
            }
            Directory.CreateDirectory(AppDataFolder);

            string urlBase = AppEnviromentEnum.ProdExterno.UrlBase;
            _previousProxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new LoopbackOnlyProxy(Report, Uri.TryCreate(urlBase, UriKind.Absolute, out Uri baseUri) ? baseUri.Host : null);
            _work = new BackgroundWork(Options.NetLog ? Report : null);

            Device = new PhoneDevice(this);
            AppVersion = new PhoneAppVersion(Options.Version, Options.Build);
            SQLite = new PhoneSQLite(AppDataFolder);
            KeyboardHelper = new PhoneKeyboardHelper(this);

            Loop = new MainLoop(ex => Report($"!! unhandled exception on the main thread (a phone's app would close): {ex.GetType().Name}: {ex.Message}"), BackgroundWork.MarkAppFlow);
            Loop.Invoke(() =>
            {
                Xamarin.Forms.Device.PlatformServices = new PhonePlatformServices(Loop, Report, AppDataFolder);
                Xamarin.Forms.Device.Info = new PhoneDeviceInfo();
                Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, PhoneSystemResourcesProvider>();
                DependencyService.RegisterSingleton<IKeyboardHelper>(KeyboardHelper);

                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => AddDialog(new AlertDialog(args)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => AddDialog(new ActionSheetDialog(args)));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => AddDialog(new PromptDialog(args)));

                // A new start of the app: its static state as a new process has it.
                GlobalResources.Current = new GlobalResources();
                new NavigationViewModel().HideLoading();
                GlobalResources.Current.UrlEstudantil = $"{urlBase}/recadastramento/api";

                App = new App(new PhoneIoCSetup(this));
                App.SendStart();
            }, TimeSpan.FromMinutes(2));

            DeviceStandIns.Wire(this);

            Settle();
            StartScreen = Flush(new StringBuilder()) + PrintScreen();
        }

        private static void SetCulture(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            try
            {
                var culture = CultureInfo.GetCultureInfo(name);
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
            }
        }

        /// <summary>
        /// Carries out one shell command, lets the app settle, and returns what happened (device
        /// reports, messages) and the screen.
        /// </summary>
        public string Run(string line)
        {
            line = (line ?? string.Empty).Trim();
            var output = new StringBuilder();
            if (line.StartsWith("#"))
            {
                return string.Empty;
            }

            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

            switch (verb)
            {
                case "help":
                case "?":
                    return Help;
                case "quit":
                case "exit":
                    QuitRequested = true;
                    return string.Empty;
                case "":
                case "show":
                case "screen":
                    break;
                case "wait":
                    double seconds = 1;
                    if (rest.Length > 0 && (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0))
                    {
                        Report($"? wait takes a number of seconds, not \"{rest}\"");
                        break;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                default:
                    // On a phone the app stays in the background until the user opens it again.
                    // Here any command other than help, quit, an empty line, show, screen or wait
                    // first sends Resume and brings the app back. A line starting with # does
                    // nothing at all.
                    if (InBackground)
                    {
                        Loop.Invoke(() =>
                        {
                            InBackground = false;
                            App.SendResume();
                        });
                        Report("device: the app comes back to the foreground");
                    }
                    try
                    {
                        Loop.Invoke(() => Execute(verb, rest));
                    }
                    catch (ShellException ex)
                    {
                        Report("? " + ex.Message);
                    }
                    catch (TimeoutException ex)
                    {
                        Report("!! " + ex.Message);
                    }
                    break;
            }

            Settle();
            Flush(output);
            output.Append(PrintScreen());
            return output.ToString();
        }

        /// <summary>
        /// The screen as it is now (without waiting); its numbering becomes the one commands use.
        /// </summary>
        public string Screen()
        {
            return PrintScreen();
        }

        /// <summary>
        /// Lets the app settle, and returns the reports and the screen if anything changed since
        /// the last screen returned, else an empty string (the end of piped input).
        /// </summary>
        public string Drain()
        {
            string last = _lastScreen;
            Settle();
            var output = new StringBuilder();
            Flush(output);
            string screen = PrintScreen();
            if (output.Length == 0 && screen == last)
            {
                return string.Empty;
            }
            return output.Append(screen).ToString();
        }

        /// <summary>
        /// Runs a function on the phone's main thread (to look at pages and view models).
        /// </summary>
        public T OnMainThread<T>(Func<T> function)
        {
            return Loop.Invoke(function);
        }

        /// <summary>
        /// The page the user sees (the leaf of the top popup, modal page or main page).
        /// </summary>
        public Page CurrentPage => Loop.Invoke(() =>
        {
            Page root = App?.MainPage;
            if (root == null)
            {
                return null;
            }
            Page top = root.Navigation.ModalStack.LastOrDefault() ?? root;
            return LeafOf(top);
        });

        /// <summary>
        /// The texts of the dialogs shown (alerts' titles and messages ...), bottom to top.
        /// </summary>
        public IReadOnlyList<string> DialogTexts => Dialogs.Select(d => string.Join("\n", new[] { d.Title }.Concat(d.Lines).Where(s => s != null))).ToList();

        /// <summary>
        /// A line for the shell's output, from any thread (device services, network guard).
        /// </summary>
        public void Report(string text)
        {
            _events.Enqueue(text);
        }

        /// <summary>
        /// Shows a dialog and waits on it (the library stand-ins' prompts use this).
        /// </summary>
        public void AddDialog(Dialog dialog)
        {
            lock (_dialogGate)
            {
                _dialogs.Add(dialog);
            }
        }

        internal void Minimize()
        {
            Report("device: the app goes to the background (home screen)");
            InBackground = true;
            Loop.Post(() => App.SendSleep());
        }

        internal void HideKeyboard()
        {
            Loop.Post(() =>
            {
                if (_focused != null)
                {
                    Unfocus(_focused);
                    Report("device: keyboard hidden");
                }
            });
        }

        /// <summary>
        /// The cell a ListView shows for an item: the list's own (kept by Forms) unless the list
        /// recycles its cells, then one made once per item and kept here, as a renderer keeps
        /// the cells on screen.
        /// </summary>
        internal Cell CellFor(ListView list, TemplatedItemsList<ItemsView<Cell>, Cell> items, int index, object item)
        {
            // With RecycleElement or RecycleElementAndDataTemplate, a platform list reuses a few
            // cells and rebinds them to other items as it scrolls. Here each non-null item gets
            // its own cell, made once and kept as long as the list is alive. So a cell's
            // BindingContext never moves to another item, and every item has a live cell whether
            // or not it would be on screen.
            if (list.CachingStrategy == ListViewCachingStrategy.RetainElement || item == null)
            {
                return items[index];
            }
            Dictionary<object, Cell> cells = _cells.GetValue(list, _ => new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance));
            if (!cells.TryGetValue(item, out Cell cell))
            {
                cell = items.ActivateContent(index, item);
                cells[item] = cell;
            }
            return cell;
        }

        internal View ItemViewFor(ItemsView items, object item)
        {
            // A CollectionView renderer recycles item views, but here one view is made per item
            // (items are compared by reference) and then kept. A DataTemplateSelector is asked
            // only on the first request for an item, so a later change in its choice is not seen.
            // All null items share one view, stored under the dictionary itself as key.
            Dictionary<object, View> views = _itemViews.GetValue(items, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            object key = item ?? views;
            if (views.TryGetValue(key, out View view))
            {
                return view;
            }
            DataTemplate template = items.ItemTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, items);
            }
            if (template == null)
            {
                return null;
            }
            object content = template.CreateContent();
            view = content as View ?? (content as ViewCell)?.View;
            if (view == null)
            {
                return null;
            }
            view.BindingContext = item;
            items.AddLogicalChild(view);
            views[key] = view;
            return view;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            try
            {
                Loop?.Invoke(() =>
                {
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                    MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                    MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                    DeviceStandIns.Unwire(this);
                    Xamarin.Forms.Application.Current = null;
                }, TimeSpan.FromSeconds(10));
            }
            catch (TimeoutException)
            {
            }
            Loop?.Dispose();
            _work?.Dispose();
            if (_previousProxy != null)
            {
                HttpClient.DefaultProxy = _previousProxy;
            }
            lock (RunningGate)
            {
                if (_running == this)
                {
                    _running = null;
                }
            }
        }

        private string Flush(StringBuilder output)
        {
            while (_events.TryDequeue(out string text))
            {
                output.Append(text.StartsWith("?") || text.StartsWith("!!") ? text : "* " + text).Append('\n');
            }
            return output.ToString();
        }

        private string PrintScreen()
        {
            string screen = Loop.Invoke(() =>
            {
                var writer = new ScreenWriter(this);
                string text = writer.Write();
                _targets = writer.Targets;
                return text;
            });
            _lastScreen = screen;
            return screen;
        }

        // ---------------------------------------------------------------- settling

        /// <summary>
        /// Waits until the app is quiet: nothing queued on the main thread, no HTTP request of the
        /// app in flight, none of its Task.Run work running, no short Task.Delay of its pending, for
        /// a while. Then does what renderers do for what is now shown (appearing, platform
        /// enabled, web views loaded), and waits again if that started anything.
        /// </summary>
        private void Settle()
        {
            Stopwatch total = Stopwatch.StartNew();
            for (int round = 0; round < 50; round++)
            {
                bool quiet = WaitQuiet(total);
                bool changed;
                try
                {
                    changed = Loop.Invoke(SyncShown);
                }
                catch (TimeoutException ex)
                {
                    Report("!! " + ex.Message);
                    return;
                }
                if (!quiet)
                {
                    Report($"(the app is still working after {Options.MaxSettleMilliseconds / 1000} s ({_busyReason}): \"wait\" gives it more time)");
                    return;
                }
                if (!changed)
                {
                    return;
                }
            }
        }

        private bool WaitQuiet(Stopwatch total)
        {
            TimeSpan horizon = TimeSpan.FromMilliseconds(Options.DelayHorizonMilliseconds);
            long executed = Loop.Executed;
            Stopwatch quiet = Stopwatch.StartNew();
            while (true)
            {
                Thread.Sleep(5);
                long nowExecuted = Loop.Executed;
                bool mainThread = Loop.IsBusy || nowExecuted != executed;
                executed = nowExecuted;
                string reason = mainThread ? "main thread work"
                    : _work.HttpInFlight > 0 ? $"{_work.HttpInFlight} HTTP request(s) in flight"
                    : _work.TasksRunning > 0 ? $"{_work.TasksRunning} background task(s) running"
                    : _work.HasDelayBegunWithin(horizon) ? "a Task.Delay"
                    : null;
                if (reason != null)
                {
                    _busyReason = reason;
                    quiet.Restart();
                }
                else if (quiet.ElapsedMilliseconds >= Options.SettleMilliseconds)
                {
                    return true;
                }
                if (total.ElapsedMilliseconds > Options.MaxSettleMilliseconds)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// On the main thread: every page of the app gets IsPlatformEnabled (queued alerts go
        /// out), focus requests of their views are answered, web views shown load their source
        /// (Navigating, Navigated), and the pages that stopped being shown get Disappearing, the
        /// ones now shown Appearing. True when anything was sent.
        /// </summary>
        private bool SyncShown()
        {
            Page root = App?.MainPage;
            var chain = new List<Page>();
            bool changed = false;
            if (root != null)
            {
                AddChain(chain, root);
                foreach (Page modal in root.Navigation.ModalStack)
                {
                    if (!(modal is PopupPage))
                    {
                        chain.Clear();
                    }
                    AddChain(chain, modal);
                }
                EnablePlatform(root);
                foreach (Page modal in root.Navigation.ModalStack)
                {
                    EnablePlatform(modal);
                }
                foreach (Page page in chain)
                {
                    changed |= HookTree(page);
                }
            }

            if (chain.SequenceEqual(_shown))
            {
                return changed;
            }
            List<Page> old = _shown;
            _shown = chain;
            if (_focused != null && !chain.Contains(PageOf(_focused)))
            {
                Unfocus(_focused);
            }
            for (int i = old.Count - 1; i >= 0; i--)
            {
                if (!chain.Contains(old[i]))
                {
                    old[i].SendDisappearing();
                }
            }
            foreach (Page page in chain)
            {
                if (!old.Contains(page))
                {
                    page.SendAppearing();
                }
            }
            return true;
        }

        private static void AddChain(List<Page> chain, Page page)
        {
            chain.Add(page);
            switch (page)
            {
                case NavigationPage navigation when navigation.CurrentPage != null:
                    AddChain(chain, navigation.CurrentPage);
                    break;
                case FlyoutPage flyout:
                    if (flyout.Flyout != null)
                    {
                        AddChain(chain, flyout.Flyout);
                    }
                    if (flyout.Detail != null)
                    {
                        AddChain(chain, flyout.Detail);
                    }
                    break;
                case MultiPage<Page> multi when multi.CurrentPage != null:
                    AddChain(chain, multi.CurrentPage);
                    break;
            }
        }

        private void EnablePlatform(Page page)
        {
            if (page == null)
            {
                return;
            }
            if (!_enabled.TryGetValue(page, out _))
            {
                _enabled.Add(page, null);
                page.IsPlatformEnabled = true;
            }
            switch (page)
            {
                case NavigationPage navigation:
                    foreach (Page child in navigation.Navigation.NavigationStack)
                    {
                        EnablePlatform(child);
                    }
                    break;
                case FlyoutPage flyout:
                    EnablePlatform(flyout.Flyout);
                    EnablePlatform(flyout.Detail);
                    break;
                case MultiPage<Page> multi:
                    foreach (Page child in multi.Children)
                    {
                        EnablePlatform(child);
                    }
                    break;
            }
        }

        private bool HookTree(Element element)
        {
            bool changed = false;
            if (element is VisualElement visual)
            {
                Hook(visual);
            }
            if (element is WebView webView && webView.IsVisible)
            {
                changed |= LoadWebView(webView);
            }
            if (element is Page && !(element is ContentPage) && !(element is TemplatedPage))
            {
                return changed;
            }
            foreach (Element child in element.LogicalChildren)
            {
                changed |= HookTree(child);
            }
            if (element is ListView list)
            {
                foreach (Element child in new[] { list.Header as Element, list.Footer as Element }.Where(e => e != null))
                {
                    changed |= HookTree(child);
                }
            }
            return changed;
        }

        internal void Hook(VisualElement element)
        {
            if (_hooked.TryGetValue(element, out _))
            {
                return;
            }
            _hooked.Add(element, null);
            element.FocusChangeRequested += OnFocusChangeRequested;
        }

        private bool LoadWebView(WebView webView)
        {
            // Only a UrlWebViewSource is loaded. A platform web view given an HtmlWebViewSource
            // shows that HTML, but here it stays blank and raises neither Navigating nor
            // Navigated. A URL already loaded into this web view is not fetched again on later
            // passes.
            string url = (webView.Source as UrlWebViewSource)?.Url;
            if (url == null)
            {
                return false;
            }
            if (_webLoaded.TryGetValue(webView, out string loaded) && loaded == url)
            {
                return false;
            }
            _webLoaded.AddOrUpdate(webView, url);
            Navigate(webView, url);
            return true;
        }

        /// <summary>
        /// What a web view does when it goes to a URL: Navigating (the app may cancel), then it
        /// loads the page: a redirect goes on to its Location (Navigating again), else Navigated
        /// with the outcome. Pages on other machines can't be reached (the network guard).
        /// </summary>
        private void Navigate(WebView webView, string url, int redirects = 0)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)webView).SendNavigating(navigating);
            if (navigating.Cancel)
            {
                Report($"web: the app stops the web view going to {url}");
                return;
            }
            _ = LoadPage(webView, url, redirects);
        }

        private async Task LoadPage(WebView webView, string url, int redirects)
        {
            WebNavigationResult result;
            string outcome;
            string location = null;
            try
            {
                // A platform web view also fetches and runs the page's scripts, styles and images.
                // Here one GET is made with WebViewClient, the body is thrown away, and success is
                // judged from the status code alone. A 3xx reply is followed to its Location at
                // most ten times. A redirect past that limit, or one with no Location, ends in
                // Failure.
                using (HttpResponseMessage response = await WebViewClient.GetAsync(url))
                {
                    int status = (int)response.StatusCode;
                    if (status >= 300 && status < 400 && response.Headers.Location != null && redirects < 10)
                    {
                        location = new Uri(new Uri(url), response.Headers.Location).ToString();
                    }
                    result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                    outcome = $"{status} {response.ReasonPhrase}";
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is InvalidOperationException || ex is TaskCanceledException || ex is UriFormatException)
            {
                result = WebNavigationResult.Failure;
                outcome = ex.Message;
            }

            if (location != null)
            {
                Report($"web: {url} redirects to {location}");
                Navigate(webView, location, redirects + 1);
                return;
            }
            Report(result == WebNavigationResult.Success ? $"web: the web view shows {url}" : $"web: the web view can't show {url} ({outcome})");
            ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, result));
        }

        private static Page PageOf(Element element)
        {
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }
            return element as Page;
        }

        /// <summary>
        /// The page a user sees inside navigation, side-menu and tabbed pages.
        /// </summary>
        internal static Page LeafOf(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        continue;
                    case FlyoutPage flyout when flyout.Detail != null:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        continue;
                    case MultiPage<Page> multi when multi.CurrentPage != null:
                        page = multi.CurrentPage;
                        continue;
                }
                return page;
            }
        }

        // ---------------------------------------------------------------- focus

        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var element = (VisualElement)sender;
            // Every focus request is reported as granted, whatever the element. A renderer sets
            // Result from whether the native view really took focus. A disabled element therefore
            // gets true here, even though ChangeFocus then does nothing for it.
            args.Result = true;
            if (!Loop.IsMainThread)
            {
                bool focus = args.Focus;
                Loop.Post(() => ChangeFocus(element, focus));
                return;
            }
            ChangeFocus(element, args.Focus);
        }

        private void ChangeFocus(VisualElement element, bool focus)
        {
            if (!focus)
            {
                if (element.IsFocused)
                {
                    Unfocus(element);
                }
                lock (_dialogGate)
                {
                    _dialogs.RemoveAll(d => d is PickerDialog p && p.Picker == element);
                }
                return;
            }
            if (!element.IsEnabled)
            {
                return;
            }
            switch (element)
            {
                case Picker picker:
                    OpenPicker(picker);
                    break;
                case DatePicker datePicker:
                    FocusOn(datePicker);
                    AddDialog(new DateDialog(datePicker, () => Unfocus(datePicker)));
                    break;
                case TimePicker timePicker:
                    FocusOn(timePicker);
                    AddDialog(new TimeDialog(timePicker, () => Unfocus(timePicker)));
                    break;
                default:
                    FocusOn(element);
                    break;
            }
        }

        private void OpenPicker(Picker picker)
        {
            FocusOn(picker);
            lock (_dialogGate)
            {
                if (_dialogs.Any(d => d is PickerDialog p && p.Picker == picker))
                {
                    return;
                }
            }
            AddDialog(new PickerDialog(picker, () => Unfocus(picker)));
        }

        private void FocusOn(VisualElement element)
        {
            if (_focused == element && element.IsFocused)
            {
                return;
            }
            if (_focused != null && _focused != element)
            {
                Unfocus(_focused);
            }
            _focused = element;
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        private void Unfocus(VisualElement element)
        {
            if (_focused == element)
            {
                _focused = null;
            }
            if (element.IsFocused)
            {
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
        }
    }
}
