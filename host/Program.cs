// IxneLio host: the console phone that stands in for the Android/iOS platform (the console loop).
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms.Internals;

namespace IxneLio.Host
{
    static class Program
    {
        /// <summary>
        /// Shows the first screen, then passes console lines to the phone on a background thread
        /// while this thread redraws. Returns 0 on every path.
        /// </summary>
        static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            MainThread.UnhandledException += e => Console.Error.WriteLine("Eccezione non gestita: " + e);
            var phone = Phone.Start(args.Contains("--ios"), Console.Out);
            var shown = phone.Screen;
            Console.Write(shown);
            int ran = 0;
            var done = false;
            // Input runs on its own thread so that a blocking ReadLine never stalls redrawing. It
            // stops at end of input or when Execute returns false, then sets done.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (!phone.Execute(line)) break;
                    Interlocked.Increment(ref ran);
                }
                Volatile.Write(ref done, true);
            }) { IsBackground = true }.Start();

            while (!Volatile.Read(ref done))
            {
                Thread.Sleep(100);
                // A pass is skipped when WaitIdle with a zero timeout returns false. Otherwise ran
                // is swapped to 0, and the screen is printed when any command ran, even if
                // unchanged, or when the text differs.
                if (!MainThread.WaitIdle(TimeSpan.Zero)) continue;
                var commands = Interlocked.Exchange(ref ran, 0);
                var screen = phone.Render();
                if (commands > 0 || screen != shown) Console.Write(shown = screen);
            }
            if (phone.Closed) return 0;
            try { phone.Settle(); }
            catch (TimeoutException e) { Console.Error.WriteLine(e.Message); }
            var last = phone.Render();
            if (ran > 0 || last != shown) Console.Write(last);
            return 0;
        }
    }
}
