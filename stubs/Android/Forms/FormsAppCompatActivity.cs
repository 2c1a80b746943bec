// Stand-in for Xamarin.Forms' Android platform (FormsAppCompatActivity and its Platform): what its
// renderers do for the app's pages, headless: enable each element, hold the modal stack, raise
// Appearing/Disappearing and a list's ItemAppearing, move focus, load a WebView's page, show a button's
// new text, and keep alerts, action sheets and prompts open until answered.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Headless;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Renderer.Load(application);
        }

        public override void OnBackPressed()
        {
            if (Renderer.Current == null || !Renderer.Current.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }
}

namespace Headless
{
    /// <summary>An alert, action sheet or prompt on the screen, waiting for the user.</summary>
    public sealed class Dialog
    {
        readonly Action<string> answer;

        internal Dialog(Page page, string kind, string title, string message, IEnumerable<string> choices, Task result, Action<string> answer)
        {
            Page = page;
            Kind = kind;
            Title = title;
            Message = message;
            Choices = choices.Where(c => c != null).ToList();
            Result = result;
            this.answer = answer;
        }

        public Page Page { get; }
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Choices { get; }
        internal Task Result { get; }
        /// <summary>A prompt's text as it opens (its initial value).</summary>
        public string Value { get; internal set; }

        internal void Answer(string text) => answer(text);

        /// <summary>The message and the choices, each in brackets.</summary>
        public string Text => (string.IsNullOrEmpty(Message) ? "" : Message + " ") + (string.IsNullOrEmpty(Value) ? "" : "\"" + Value + "\" ") + string.Join(" ", Choices.Select(c => "[" + c + "]"));

        public override string ToString() => Kind + " \"" + Title + "\": " + Text;
    }

    /// <summary>The platform under the app's pages: one per loaded Application.</summary>
    public sealed class Renderer : INavigation
    {
        readonly List<Page> modals = new List<Page>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly ConditionalWeakTable<ListView, object> lists = new ConditionalWeakTable<ListView, object>();
        readonly ConditionalWeakTable<WebView, string[]> webPages = new ConditionalWeakTable<WebView, string[]>();
        static readonly HttpClient Http = new HttpClient();
        VisualElement focused;

        Renderer(Application app)
        {
            App = app;
            app.NavigationProxy.Inner = this;
            Attach(app);
            app.PropertyChanging += OnAppChanging;
            app.PropertyChanged += OnAppChanged;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
                Open(new Dialog(page, "alert", a.Title, a.Message, new[] { a.Accept, a.Cancel }, a.Result.Task,
                    text => a.SetResult(text != null && text == a.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
                Open(new Dialog(page, "sheet", a.Title, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }), a.Result.Task, a.SetResult)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
                Open(new Dialog(page, "prompt", a.Title, a.Message, new[] { a.Accept, a.Cancel }, a.Result.Task, a.SetResult) { Value = a.InitialValue }));
        }

        public static Renderer Current { get; private set; }

        public Application App { get; }

        public IReadOnlyList<Dialog> Dialogs => dialogs;

        internal static void Load(Application app)
        {
            Current?.Unload();
            Current = new Renderer(app);
            // Android starts the app and shows its page once the activity's OnCreate has returned.
            Phone.UiContext.Post(_ =>
            {
                app.SendStart();
                Current?.Top()?.SendAppearing();
            }, null);
        }

        internal void Unload()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            App.PropertyChanging -= OnAppChanging;
            App.PropertyChanged -= OnAppChanged;
            if (Current == this)
                Current = null;
        }

        /// <summary>The page on top (a modal page or the app's MainPage), then each page shown inside it.</summary>
        public IEnumerable<Page> ShownPages()
        {
            for (var page = Top(); page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                yield return page;
        }

        Page Top() => modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;

        bool IsShown(Page page) => ShownPages().Contains(page);

        // A renderer comes with each element added under the app or under a modal page (whose parent
        // is the app, though not one of its children).
        void Attach(Element root)
        {
            root.DescendantAdded -= OnDescendantAdded;
            root.DescendantAdded += OnDescendantAdded;
            Enable(root);
            foreach (var element in root.Descendants().ToList())
                Enable(element);
        }

        void OnDescendantAdded(object sender, ElementEventArgs e) => Enable(e.Element);

        void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                visual.FocusChangeRequested -= OnFocusChangeRequested;
                visual.FocusChangeRequested += OnFocusChangeRequested;
            }
            if (element is NavigationPage navigation)
            {
                navigation.Pushed -= OnPushed;
                navigation.Pushed += OnPushed;
                navigation.Popped -= OnPopped;
                navigation.Popped += OnPopped;
                navigation.PoppedToRoot -= OnPopped;
                navigation.PoppedToRoot += OnPopped;
            }
            if (element is MultiPage<Page> tabs)
            {
                tabs.PropertyChanging -= OnTabChanging;
                tabs.PropertyChanging += OnTabChanging;
                tabs.CurrentPageChanged -= OnTabChanged;
                tabs.CurrentPageChanged += OnTabChanged;
            }
            if (element is ListView list && !lists.TryGetValue(list, out _))
            {
                lists.Add(list, null);
                ((INotifyCollectionChanged)list.TemplatedItems).CollectionChanged += (sender, e) =>
                    ShowRows(list, e.Action == NotifyCollectionChangedAction.Add ? e.NewItems.OfType<Cell>().ToList() : null);
                ShowRows(list, null);
            }
            if (element is Button button)
            {
                button.PropertyChanged -= OnButtonChanged;
                button.PropertyChanged += OnButtonChanged;
            }
            if (element is WebView web && !webPages.TryGetValue(web, out _))
            {
                var page = new string[1];
                webPages.Add(web, page);
                web.EvaluateJavaScriptRequested += script => Task.FromResult(Evaluate(page[0], script));
                web.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName && !(web.Source is LoadedSource))
                        Load(web, page);
                };
                Load(web, page);
            }
        }

        // A button's new text is drawn at once; the text screen prints it, as a step may change it back
        // before it ends (a payment button showing "Card Declined!" for a moment).
        void OnButtonChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Element page = (Button)sender;
            while (page != null && !(page is Page))
                page = page.Parent;
            if (e.PropertyName == Button.TextProperty.PropertyName && ((Button)sender).IsVisible && IsShown((Page)page))
                Phone.Show("[button] " + ((Button)sender).Text);
        }

        // Android's WebView: loads the source URL, raises Navigating and Navigated, and, once the page is
        // finished, sets Source to the URL loaded (as its WebViewClient does).
        async void Load(WebView web, string[] page)
        {
            var url = (web.Source as UrlWebViewSource)?.Url;
            if (url == null)
                return;
            var controller = (IWebViewController)web;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            var result = WebNavigationResult.Success;
            try
            {
                page[0] = await Http.GetStringAsync(url);
            }
            catch (Exception)
            {
                page[0] = "";
                result = WebNavigationResult.Failure;
            }
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, result));
            ((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, new LoadedSource { Url = url });
        }

        sealed class LoadedSource : UrlWebViewSource
        {
        }

        // What Android's evaluateJavascript answers (a JSON value) for the scripts a page asks: the
        // document's body; anything else is null.
        static string Evaluate(string html, string script)
        {
            if (script.Trim().TrimEnd(';') != "document.body.innerHTML")
                return "null";
            html = html ?? "";
            var start = html.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            start = start < 0 ? 0 : html.IndexOf('>', start) + 1;
            var end = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            return JsonConvert.SerializeObject(html.Substring(start, (end < start ? html.Length : end) - start));
        }

        // The text screen shows every row of a list, so each row appears (ItemAppearing) as it comes,
        // once the loop has handled what added it, as Android's adapter lays a row out (grouped lists
        // aside). Null: all the rows the list holds then.
        static void ShowRows(ListView list, List<Cell> rows) => Phone.UiContext.Post(_ =>
        {
            if (list.IsGroupingEnabled)
                return;
            foreach (var cell in rows ?? list.TemplatedItems.ToList())
                ((IListViewController)list).SendCellAppearing(cell);
        }, null);

        void OnPushed(object sender, NavigationEventArgs e)
        {
            var navigation = (NavigationPage)sender;
            if (!IsShown(navigation))
                return;
            var stack = navigation.Navigation.NavigationStack;
            if (stack.Count > 1)
                stack[stack.Count - 2].SendDisappearing();
            e.Page.SendAppearing();
        }

        void OnPopped(object sender, NavigationEventArgs e)
        {
            var navigation = (NavigationPage)sender;
            if (!IsShown(navigation))
                return;
            if (e is PoppedToRootEventArgs toRoot)
            {
                foreach (var page in toRoot.PoppedPages)
                    page.SendDisappearing();
            }
            else
            {
                e.Page.SendDisappearing();
            }
            navigation.CurrentPage?.SendAppearing();
        }

        void OnTabChanging(object sender, PropertyChangingEventArgs e)
        {
            var tabs = (MultiPage<Page>)sender;
            if (e.PropertyName == nameof(tabs.CurrentPage) && IsShown(tabs))
                tabs.CurrentPage?.SendDisappearing();
        }

        void OnTabChanged(object sender, EventArgs e)
        {
            var tabs = (MultiPage<Page>)sender;
            if (IsShown(tabs))
                tabs.CurrentPage?.SendAppearing();
        }

        // A new MainPage gets a new platform on Android: the old page and its modal pages go away.
        void OnAppChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage))
                return;
            foreach (var page in modals.AsEnumerable().Reverse())
                page.SendDisappearing();
            modals.Clear();
            App.MainPage?.SendDisappearing();
        }

        // The app raises no DescendantAdded for a new MainPage: its renderers come here.
        void OnAppChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage))
                return;
            Attach(App);
            App.MainPage?.SendAppearing();
        }

        void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus && focused != null && focused != element)
                SetFocused(focused, false);
            SetFocused(element, e.Focus);
            focused = e.Focus ? element : null;
            e.Result = true;
        }

        static void SetFocused(VisualElement element, bool value) =>
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, value);

        void Open(Dialog dialog)
        {
            Element root = dialog.Page;
            while (root.Parent != null)
                root = root.Parent;
            if (root != App)
                return;
            dialogs.Add(dialog);
            AsyncWork.Watch.WaitsForUser(dialog.Result, true);
        }

        /// <summary>The user picks one of the top dialog's choices (or types a prompt's text and accepts; its cancel button cancels).</summary>
        public void Answer(string text)
        {
            if (dialogs.Count == 0)
                throw new InvalidOperationException("No alert is open.");
            var dialog = dialogs[dialogs.Count - 1];
            if (dialog.Kind != "prompt")
            {
                text = dialog.Choices.FirstOrDefault(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException("\"" + text + "\" is not a choice of " + dialog);
            }
            else if (string.Equals(text, dialog.Choices[1], StringComparison.OrdinalIgnoreCase))
            {
                text = null;
            }
            Close(dialog, text);
        }

        void Close(Dialog dialog, string text)
        {
            dialogs.Remove(dialog);
            AsyncWork.Watch.WaitsForUser(dialog.Result, false);
            dialog.Answer(text);
        }

        /// <summary>Android's Back key: closes the top dialog, then the top modal page, then pops.</summary>
        public bool SendBackButtonPressed()
        {
            if (dialogs.Count > 0)
            {
                Close(dialogs[dialogs.Count - 1], null);
                return true;
            }
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    App.NavigationProxy.PopModalAsync();
                return true;
            }
            return App.MainPage != null && App.MainPage.SendBackButtonPressed();
        }

        // The application's navigation: only modal pages are global on Android.
        public IReadOnlyList<Page> ModalStack => modals.ToList();

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        public Task PushModalAsync(Page modal, bool animated)
        {
            Top()?.SendDisappearing();
            Attach(modal);
            modals.Add(modal);
            modal.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (modals.Count == 0)
                throw new InvalidOperationException("No modal page to pop.");
            var modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            modal.SendDisappearing();
            Top()?.SendAppearing();
            return Task.FromResult(modal);
        }

        public void InsertPageBefore(Page page, Page before) => throw NotGlobal();
        public Task<Page> PopAsync() => throw NotGlobal();
        public Task<Page> PopAsync(bool animated) => throw NotGlobal();
        public Task PopToRootAsync() => throw NotGlobal();
        public Task PopToRootAsync(bool animated) => throw NotGlobal();
        public Task PushAsync(Page page) => throw NotGlobal();
        public Task PushAsync(Page page, bool animated) => throw NotGlobal();
        public void RemovePage(Page page) => throw NotGlobal();

        static Exception NotGlobal() => new InvalidOperationException("Page navigation needs a NavigationPage on Android.");
    }
}
