// IxneLio host: the console phone that stands in for the Android/iOS platform (screen, taps, keys).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FFImageLoading.Forms;
using IxneLio.Controls;
using IxneLio.Interfaces;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace IxneLio.Host
{
    /// <summary>
    /// Drives the app as text: Start builds it on MainThread, Render draws the top page into Screen
    /// and numbers what can be tapped or typed into, and Execute, Tap, Type and Answer act on those
    /// numbers, the last three then settling and rendering again.
    /// </summary>
    public class Phone
    {
        /// <summary>
        /// One numbered line: Tap is set for buttons, list rows and tap-gesture views, Entry for
        /// text fields, and Text is what Find matches.
        /// </summary>
        record Item(Element El, string Text, Action Tap, Entry Entry = null);

        /// <summary>
        /// Set only when Start got no contacts, so contact answers in Execute work only with the
        /// built-in console picker.
        /// </summary>
        readonly ConsoleContacts book;
        /// <summary>
        /// Replaced whole by each Draw, so [n] on the last Screen means items[n - 1].
        /// </summary>
        List<Item> items = new List<Item>();
        ListView refreshable;
        TabbedPage tabs;

        Phone(TextWriter output, IMobileContact contacts)
        {
            // Synchronized because both the main thread and the caller write to it; a null writer
            // discards the output.
            Output = TextWriter.Synchronized(output ?? TextWriter.Null);
            Contacts = contacts ?? (book = new ConsoleContacts(Output));
        }

        public TextWriter Output { get; }
        public IMobileContact Contacts { get; }
        public bool Closed { get; private set; }
        public string Screen { get; private set; }
        public Alert Alert => Alert.Pending;
        public Page TopPage => MainThread.Invoke(() => Top());
        public bool AskingContact => book?.Asking == true;

        /// <summary>
        /// The main thread starts first. Alerts left by an earlier Start are answered false until
        /// none remains. After up to 5 s of waiting for idle, one main-thread call resets services,
        /// subscribers, the push manager and popups, then builds the App.
        /// </summary>
        public static Phone Start(bool ios = false, TextWriter output = null, IMobileContact contacts = null)
        {
            var phone = new Phone(output, contacts);
            MainThread.Start();
            for (Alert old; (old = Alert.Pending) != null;)
                MainThread.Invoke(() => old.Answer(false));
            MainThread.WaitIdle(TimeSpan.FromSeconds(5));
            MainThread.Invoke(() =>
            {
                Device.RuntimePlatform = ios ? Device.iOS : Device.Android;
                DependencyService.RegisterSingleton<ILocalize>(new Localize());
                DependencyService.RegisterSingleton<ILogCustom>(new LogFile());
                DependencyService.RegisterSingleton<IToastCustom>(new Toast(phone.Output));
                DependencyService.RegisterSingleton<IMobileContact>(phone.Contacts);
                DependencyService.RegisterSingleton<INotificationToken>(new NotificationToken());
                MessagingCenter.ClearSubscribers();
                FirebasePushNotificationManager.Initialize();
                foreach (var popup in PopupNavigation.PopupStack.ToList())
                    PopupNavigation.RemovePageAsync(popup, false);
                // In Xamarin.Forms the Application constructor makes the new App
                // Application.Current, which is how the rest of this class reaches it.
                new App();
            });
            phone.Settle();
            phone.Render();
            return phone;
        }

        /// <summary>
        /// Returns once the main thread is idle, stays idle through a 100 ms pause and is still
        /// idle right after; work queued during the pause sends the loop round again. Returns at
        /// once while the contact picker waits on console input, and throws after 30 s.
        /// </summary>
        public void Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < end)
            {
                if (AskingContact) return;
                if (!MainThread.WaitIdle(TimeSpan.FromMilliseconds(100))) continue;
                Thread.Sleep(100);
                if (MainThread.WaitIdle(TimeSpan.Zero)) return;
            }
            throw new TimeoutException("L'app non si ferma (30 s)");
        }

        /// <summary>
        /// Returns false only for quit, for a back that closes the app, or once the app is closed;
        /// errors are printed and give true. It neither settles nor renders, so numbers stay those
        /// of the last Render.
        /// </summary>
        public bool Execute(string line)
        {
            line = (line ?? "").Trim();
            // A pending contact question takes the line first, even when closed; "cancel" answers
            // null.
            if (AskingContact) { book.Answer(line == "cancel" ? null : line); return true; }
            if (Closed) return false;
            // Only the first space splits: "3 hello world" gives word "3" and arg "hello world".
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var word = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            var arg = parts.Length > 1 ? parts[1] : null;
            try
            {
                var alert = Alert;
                if (alert != null && word == "back") word = "cancel";
                // While an alert is open only these words pass, so nothing behind it can be
                // tapped.
                if (alert != null && word is not ("" or "quit" or "notify" or "ok" or "cancel"))
                {
                    Output.WriteLine("Prima rispondi all'avviso: ok / cancel");
                    return true;
                }
                switch (word)
                {
                    case "": return true;
                    case "quit": return false;
                    case "ok" or "cancel":
                        if (alert == null) Output.WriteLine("Nessun avviso aperto");
                        else MainThread.Invoke(() => alert.Answer(word == "ok"));
                        return true;
                    // Without tabs, or with a number out of range, the case fails and "tab" ends
                    // as an unknown command.
                    case "tab" when int.TryParse(arg, out var t) && tabs != null && t >= 1 && t <= tabs.Children.Count:
                        var tp = tabs;
                        MainThread.Invoke(() => tp.CurrentPage = tp.Children[t - 1]);
                        return true;
                    case "refresh":
                        var lv = refreshable;
                        if (lv == null) Output.WriteLine("Niente da aggiornare");
                        else MainThread.Invoke(lv.SendRefreshing);
                        return true;
                    case "back":
                        // False means neither a popup nor the page took the key, so the app counts
                        // as closed.
                        if (MainThread.Invoke(Back)) return true;
                        Closed = true;
                        Output.WriteLine("App chiusa.");
                        return false;
                    case "notify":
                        MainThread.Invoke(() => CrossFirebasePushNotification.Current.RaiseNotificationOpened(
                            new Dictionary<string, object> { ["title"] = "IxneLio", ["body"] = "Hai ricevuto un biglietto" }));
                        return true;
                }
                var list = items;
                // "3" taps item 3 and "3 text" types into it; text for a non-field, or no text for
                // a field, is reported as unknown.
                if (int.TryParse(word, out var n) && n >= 1 && n <= list.Count)
                {
                    var it = list[n - 1];
                    if (arg != null && it.Entry != null) { MainThread.Invoke(() => it.Entry.Text = arg); return true; }
                    if (arg == null && it.Tap != null) { MainThread.Invoke(it.Tap); return true; }
                }
                Output.WriteLine("Comando sconosciuto");
            }
            catch (Exception e) { Output.WriteLine("Errore: " + e); }
            return true;
        }

        static bool Back()
        {
            if (PopupNavigation.PopupStack.Count > 0) { PopupNavigation.PopAsync(); return true; }
            return Application.Current.MainPage.SendBackButtonPressed();
        }

        public void Tap(string what)
        {
            if (Alert != null) throw new InvalidOperationException("Avviso aperto:\n" + Render());
            var it = Find(what, i => i.Tap != null);
            MainThread.Invoke(it.Tap);
            Settle();
            Render();
        }

        public void Type(string what, string text)
        {
            var it = Find(what, i => i.Entry != null);
            MainThread.Invoke(() => it.Entry.Text = text);
            Settle();
            Render();
        }

        public void Answer(bool ok)
        {
            var alert = Alert ?? throw new InvalidOperationException("Nessun avviso aperto\n" + Screen);
            MainThread.Invoke(() => alert.Answer(ok));
            Settle();
            Render();
        }

        /// <summary>
        /// Renders first so it matches the current screen. An exact StyleId beats a
        /// case-insensitive substring of Text, and the first match in screen order wins: with
        /// "(Annulla)" and "(Accedi)" shown, "acc" picks the second.
        /// </summary>
        Item Find(string what, Func<Item, bool> kind)
        {
            Render();
            var found = items.Where(kind).ToList();
            return found.FirstOrDefault(i => i.El?.StyleId == what)
                ?? found.FirstOrDefault(i => i.Text?.Contains(what, StringComparison.OrdinalIgnoreCase) == true)
                ?? throw new InvalidOperationException($"Non trovo '{what}' sullo schermo:\n{Screen}");
        }

        Page Top() => PopupNavigation.PopupStack.LastOrDefault() ?? Current();

        /// <summary>
        /// Unwraps containers down to the page shown: a TabbedPage whose current child is a
        /// NavigationPage showing P gives P and sets tabs to that TabbedPage. Gives null before an
        /// App exists.
        /// </summary>
        Page Current()
        {
            tabs = null;
            var page = Application.Current?.MainPage;
            while (true)
            {
                if (page is NavigationPage np) page = np.CurrentPage;
                else if (page is TabbedPage tp) { tabs = tp; page = tp.CurrentPage; }
                else break;
            }
            return page;
        }

        public string Render() => Screen = MainThread.Invoke(Draw);

        /// <summary>
        /// Builds the text in order: a rule, the tab bar, a popup or title header, the page's
        /// elements, the page under a popup, then an open alert. items is replaced only at the end,
        /// so it matches the text returned.
        /// </summary>
        string Draw()
        {
            var sb = new StringBuilder();
            var list = new List<Item>();
            refreshable = null;
            var top = Top();
            sb.AppendLine(new string('=', 44));
            if (tabs != null)
                sb.AppendLine("Tab: " + string.Join("  ", tabs.Children.Select((c, i) => c == tabs.CurrentPage ? $"[{i + 1} {c.Title}]" : $"{i + 1} {c.Title}")));
            var popup = top as Rg.Plugins.Popup.Pages.PopupPage;
            if (popup != null) sb.AppendLine("+--- popup ---");
            else if (!string.IsNullOrEmpty(top?.Title)) sb.AppendLine("# " + top.Title);
            if (top != null) Walk(top, sb, list, false);
            if (popup != null)
            {
                var under = Current();
                sb.AppendLine($"+--- sotto: {(string.IsNullOrEmpty(under?.Title) ? under?.GetType().Name : under.Title)}");
            }
            var alert = Alert.Pending;
            if (alert != null)
            {
                sb.AppendLine("+" + new string('-', 43));
                foreach (var text in new[] { alert.Title, alert.Message }.Where(t => !string.IsNullOrEmpty(t)))
                    foreach (var l in text.Split('\n')) sb.AppendLine("| " + l.TrimEnd('\r'));
                sb.AppendLine($"| ok = {alert.Accept}" + (alert.Cancel != null ? $"   cancel = {alert.Cancel}" : ""));
                sb.AppendLine("+" + new string('-', 43));
            }
            items = list;
            return sb.ToString();
        }

        /// <summary>
        /// Walks logical children depth-first, and a hidden element hides its whole subtree. The
        /// cases below are drawn whole and stop the descent. Any other view with a tap gesture
        /// becomes one item. inTap then stops that view's labels and images from being printed
        /// again and keeps nested tap views from being numbered. Entries and buttons inside it
        /// still get numbers.
        /// </summary>
        void Walk(Element e, StringBuilder sb, List<Item> list, bool inTap)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            void Add(string shown, Item it) { list.Add(it); sb.AppendLine($"[{list.Count}] {shown}"); }
            switch (e)
            {
                case EntryCustom ec:
                    // The first visible Entry inside takes the text; First throws if there is
                    // none.
                    var inner = Descendants(ec).OfType<Entry>().First();
                    Add($"{ec.Hint}: {Value(inner)}", new Item(ec, ec.Hint, null, inner));
                    return;
                case Entry en:
                    Add($"{en.Placeholder}: {Value(en)}", new Item(en, en.Placeholder, null, en));
                    return;
                case Button b:
                    Add($"({b.Text})", new Item(b, b.Text, b.SendClicked));
                    return;
                case Label l when tap == null:
                    if (!inTap && !string.IsNullOrEmpty(l.Text)) sb.AppendLine(l.Text);
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) sb.AppendLine("(caricamento...)");
                    return;
                case ListView lv:
                    refreshable ??= lv;
                    if (lv.Cells.Count == 0) sb.AppendLine("(lista vuota)");
                    foreach (var cell in lv.Cells)
                    {
                        // Each row keeps its own BindingContext, which ItemTapped receives when
                        // the row is tapped.
                        var item = cell.BindingContext;
                        var row = string.Join(" | ", Labels(cell));
                        Add(row, new Item(cell, row, () => lv.SendItemTapped(item)));
                    }
                    return;
                case Map map:
                    // Falls back from the visible region's center to the first pin, then to 0,0.
                    // Invariant keeps '.' as the decimal mark, so 45.4642 prints as 45.46420.
                    var c = map.VisibleRegion?.Center ?? map.Pins.FirstOrDefault()?.Position ?? default;
                    sb.AppendLine(FormattableString.Invariant($"Mappa: centro {c.Latitude:0.00000}, {c.Longitude:0.00000}"));
                    foreach (var pin in map.Pins) sb.AppendLine($"  Pin: {pin.Label} - {pin.Address}");
                    return;
            }
            var drawn = e is ZXingBarcodeImageView qr ? "QR\n" + Qr(qr.Matrix) : ImageName(e);
            if (tap != null && !inTap)
            {
                var v = (View)e;
                // The text is the view's own image name, else its labels, else the images inside
                // it, else "(StyleId)" or "(TypeName)".
                var text = drawn ?? string.Join(" | ", Labels(e));
                if (text.Length == 0) text = string.Join(" ", Descendants(e).Select(ImageName).Where(n => n != null));
                Add(text.Length > 0 ? text : $"({e.StyleId ?? e.GetType().Name})", new Item(e, text, () => tap.SendTapped(v)));
                inTap = true;
            }
            else if (drawn != null && (!inTap || e is ZXingBarcodeImageView)) sb.AppendLine(drawn);
            foreach (var child in e.LogicalChildren) Walk(child, sb, list, inTap);
        }

        static string Value(Entry e) => e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text;

        static IEnumerable<Element> Descendants(Element e) =>
            e.LogicalChildren.Where(c => c is not VisualElement v || v.IsVisible).SelectMany(c => Descendants(c).Prepend(c));

        static IEnumerable<string> Labels(Element e) =>
            Descendants(e).Prepend(e).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t));

        /// <summary>
        /// "IxneLio.Assets.images.iconExpired.png" gives "[img iconExpired.png]"; names starting
        /// lineFade, ticket_ or bg give null and are left out.
        /// </summary>
        static string ImageName(Element e)
        {
            var src = e is Image i ? i.Source : e is CachedImage ci ? ci.Source : null;
            var name = src switch
            {
                FileImageSource f => f.File,
                UriImageSource u => u.Uri?.ToString(),
                StreamImageSource s => s.ResourceName,
                _ => null
            };
            if (name == null) return null;
            name = name.Replace("IxneLio.Assets.images.", "");
            return name.StartsWith("lineFade") || name.StartsWith("ticket_") || name.StartsWith("bg") ? null : $"[img {name}]";
        }

        /// <summary>
        /// The module size is the top-left dark run divided by 7, the width of a QR finder pattern,
        /// and each module is sampled at its center. With 4-pixel modules the run is 28 and s is 4,
        /// so a code 84 pixels wide gives w = 83 / 4 + 1 = 21.
        /// </summary>
        static string Qr(BitMatrix m)
        {
            if (m == null) return "  (vuoto)";
            int x0 = int.MaxValue, y0 = -1, x1 = 0, y1 = 0;
            for (int y = 0; y < m.Height; y++)
                for (int x = 0; x < m.Width; x++)
                    if (m[x, y]) { if (y0 < 0) y0 = y; x0 = Math.Min(x0, x); x1 = Math.Max(x1, x); y1 = y; }
            if (y0 < 0) return "  (vuoto)";
            int run = 0;
            while (x0 + run < m.Width && m[x0 + run, y0]) run++;
            int s = Math.Max(1, run / 7), w = (x1 - x0) / s + 1, h = (y1 - y0) / s + 1;
            // Outside the code At is false, which draws a one-module light border.
            bool At(int col, int row) => col >= 0 && row >= 0 && col < w && row < h && m[x0 + col * s + s / 2, y0 + row * s + s / 2];
            var sb = new StringBuilder();
            // Each text line packs two module rows: both dark gives █, top only ▀, bottom only ▄.
            for (int row = -1; row <= h; row += 2)
            {
                sb.Append("  ");
                for (int col = -1; col <= w; col++)
                {
                    bool a = At(col, row), b = At(col, row + 1);
                    sb.Append(a ? (b ? '█' : '▀') : (b ? '▄' : ' '));
                }
                if (row + 2 <= h) sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
