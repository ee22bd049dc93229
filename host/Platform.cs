// IxneLio host: the console phone that stands in for the Android/iOS platform (its platform services).
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxneLio.Interfaces;

namespace IxneLio.Host
{
    /// <summary>
    /// Always reports it-IT; SetLocale changes both cultures of the calling thread only.
    /// </summary>
    class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => new CultureInfo("it-IT");
        public void SetLocale(CultureInfo ci) { Thread.CurrentThread.CurrentCulture = ci; Thread.CurrentThread.CurrentUICulture = ci; }
    }

    class LogFile : ILogCustom
    {
        static readonly object gate = new object();
        /// <summary>
        /// Uses IXNELIO_LOG when it is set and non-empty, else a file in the temp folder. The
        /// static gate serializes appends from every instance and thread.
        /// </summary>
        static readonly string path = Environment.GetEnvironmentVariable("IXNELIO_LOG") is { Length: > 0 } p ? p : Path.Combine(Path.GetTempPath(), "ixnelio-host.log");
        public void LogCustom(string text) { lock (gate) File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}{Environment.NewLine}"); }
    }

    class Toast : IToastCustom
    {
        readonly TextWriter output;
        public Toast(TextWriter output) => this.output = output;
        public void ToastCustom(string text) => output.WriteLine("Toast: " + text);
    }

    class NotificationToken : INotificationToken
    {
        /// <summary>
        /// Uses IXNELIO_DEVICE_TOKEN when it is non-empty, else a fixed value.
        /// </summary>
        public string GetNotificationCode() => Environment.GetEnvironmentVariable("IXNELIO_DEVICE_TOKEN") is { Length: > 0 } t ? t : "ixnelio-host-device-token-0001";
    }

    class ConsoleContacts : IMobileContact
    {
        readonly TextWriter output;
        TaskCompletionSource<string> asking;
        public ConsoleContacts(TextWriter output) => this.output = output;
        public bool Asking => asking != null;
        public Task<string> ChooseContact()
        {
            // Continuations run asynchronously, so code awaiting the choice does not run inside
            // Answer on the caller's thread.
            asking = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            output.WriteLine("Rubrica: scrivi il numero del contatto (cancel = chiudi)");
            return asking.Task;
        }
        /// <summary>
        /// Exchange clears asking before completing, so Asking turns false and a second Answer, or
        /// one given when nothing was asked, does nothing.
        /// </summary>
        public void Answer(string number) => Interlocked.Exchange(ref asking, null)?.SetResult(number);
    }
}
