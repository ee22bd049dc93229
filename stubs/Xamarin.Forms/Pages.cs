// Stand-in for Xamarin.Forms (the package is not served here): pages, navigation, the application and the alerts that the platform answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        INavigation navigation;
        internal bool HasAppeared;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public INavigation Navigation => navigation ??= new PageNavigation(this);

        /// <summary>
        /// No dialog is shown. The task ends only when something calls Answer on the Alert that
        /// Alert.Pending returns, whereas Xamarin.Forms has the platform display and answer the
        /// alert.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel) => Alert.Show(this, title, message, cancel, null);
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Alert.Show(this, title, message, accept, cancel);

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // The page shown inside a NavigationPage or MultiPage; appearing passes on to it.
        internal virtual Page Shown => null;

        public void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            OnAppearing();
            Shown?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            Shown?.SendDisappearing();
            OnDisappearing();
        }
    }

    sealed class PageNavigation : INavigation
    {
        readonly Page page;
        public PageNavigation(Page page) => this.page = page;

        NavigationPage Find()
        {
            for (Element e = page; e != null; e = e.Parent) if (e is NavigationPage n) return n;
            return null;
        }

        /// <summary>
        /// This stub throws with the Android wording whatever RuntimePlatform says. On iOS,
        /// Xamarin.Forms gives the same error with iOS named in it.
        /// </summary>
        NavigationPage Nav => Find() ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        public IReadOnlyList<Page> NavigationStack => Find()?.NavigationStack ?? Array.Empty<Page>();
        public Task PushAsync(Page page) => Nav.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Nav.PushAsync(page, animated);
        public Task<Page> PopAsync() => Nav.PopAsync();
        public Task<Page> PopAsync(bool animated) => Nav.PopAsync(animated);
        public Task PopToRootAsync() => Nav.PopToRootAsync();
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), propertyChanged: (b, o, n) => ((Element)b).Reparent((Element)o, (Element)n));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IReadOnlyList<Element> LogicalChildren => Content == null ? Array.Empty<Element>() : new Element[] { Content };
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) => PushAsync(root);

        public Page CurrentPage => stack.LastOrDefault();
        public Page RootPage => stack.FirstOrDefault();
        internal IReadOnlyList<Page> NavigationStack => stack.ToArray();
        internal override Page Shown => CurrentPage;
        public override IReadOnlyList<Element> LogicalChildren => stack;

        public Task PushAsync(Page page) => PushAsync(page, true);
        /// <summary>
        /// The animated flag is ignored, and the returned task is already complete. In
        /// Xamarin.Forms the task ends only once the platform has shown the page.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            stack.Add(page);
            page.Parent = this;
            if (HasAppeared) { old?.SendDisappearing(); page.SendAppearing(); }
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = stack[^1];
            stack.RemoveAt(stack.Count - 1);
            Left(page);
            return Task.FromResult(page);
        }

        public Task PopToRootAsync()
        {
            if (stack.Count <= 1) return Task.CompletedTask;
            var top = stack[^1];
            var removed = stack.Skip(1).ToList();
            stack.RemoveRange(1, stack.Count - 1);
            top.SendDisappearing();
            foreach (var p in removed) p.Parent = null;
            if (HasAppeared) CurrentPage.SendAppearing();
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        void Left(Page page)
        {
            page.SendDisappearing();
            page.Parent = null;
            if (HasAppeared) CurrentPage.SendAppearing();
            OnPropertyChanged(nameof(CurrentPage));
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (stack.Count > 1) { PopAsync(); return true; }
            return false;
        }
    }

    [ContentProperty("Children")]
    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ElementCollection<T> children = new ElementCollection<T>();
        T current;

        protected MultiPage()
        {
            children.Owner = this;
            children.Changed = (child, added) =>
            {
                if (added && current == null) CurrentPage = child;
                else if (!added && child == current) CurrentPage = children.FirstOrDefault();
            };
        }

        public IList<T> Children => children;
        public override IReadOnlyList<Element> LogicalChildren => children;
        internal override Page Shown => current;
        public event EventHandler CurrentPageChanged;

        public T CurrentPage
        {
            get => current;
            set
            {
                if (current == value) return;
                var old = current;
                current = value;
                if (HasAppeared) { old?.SendDisappearing(); value?.SendAppearing(); }
                OnPropertyChanged();
                OnCurrentPageChanged();
            }
        }

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);
        protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() ?? false;
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
    }

    public class Application : Element
    {
        Page mainPage;
        internal ResourceDictionary resources;

        public Application() => Current = this;

        public static Application Current { get; set; }
        public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set { resources = value; ResolveDynamicResources(); } }
        public override IReadOnlyList<Element> LogicalChildren => mainPage == null ? Array.Empty<Element>() : new Element[] { mainPage };

        public Page MainPage
        {
            get => mainPage;
            set
            {
                // Setting null detaches the old page and is accepted here. Xamarin.Forms' MainPage
                // setter throws ArgumentNullException for null.
                if (mainPage == value) return;
                var old = mainPage;
                mainPage = value;
                if (old != null) { old.SendDisappearing(); old.Parent = null; }
                if (value != null) { value.Parent = this; value.SendAppearing(); }
                OnPropertyChanged();
            }
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
    }
}

namespace Xamarin.Forms.Internals
{
    // What Page.DisplayAlert shows: the platform answers it. The one-button form has its button in Accept and Cancel null.
    public sealed class Alert
    {
        static readonly List<Alert> pending = new List<Alert>();
        readonly TaskCompletionSource<bool> answered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        Alert(Page page, string title, string message, string accept, string cancel) { Page = page; Title = title; Message = message; Accept = accept; Cancel = cancel; }

        public static Alert Pending { get { lock (MainThread.Gate) return pending.FirstOrDefault(); } }
        public Page Page { get; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }

        internal static Task<bool> Show(Page page, string title, string message, string accept, string cancel)
        {
            var alert = new Alert(page, title, message, accept, cancel);
            lock (MainThread.Gate) { pending.Add(alert); Monitor.PulseAll(MainThread.Gate); }
            return alert.answered.Task;
        }

        public void Answer(bool accept)
        {
            // Completing inside the lock queues the awaiting code before the alert stops counting as idle.
            lock (MainThread.Gate)
            {
                if (!pending.Remove(this)) return;
                answered.SetResult(accept);
                Monitor.PulseAll(MainThread.Gate);
            }
        }
    }
}
