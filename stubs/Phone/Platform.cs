// Part of the phone stand-in: the platform's share of Xamarin.Forms that a phone's renderers would
// give (no drawing): Device.PlatformServices, the system resources, and one UI thread on which
// BeginInvokeOnMainThread and the continuations of UI code run, in order.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int pending;
        long lastWork = Environment.TickCount64;

        public Action<string> Print = Console.WriteLine;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { Print("exception: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message); }
                finally { lastWork = Environment.TickCount64; Interlocked.Decrement(ref pending); }
            }
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            Interlocked.Increment(ref pending);
            queue.Add((callback, state));
        }

        public override void Send(SendOrPostCallback callback, object state) => Invoke(() => { callback(state); return 0; });

        /// <summary>Runs work on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> work)
        {
            if (IsCurrent)
                return work();
            var done = new TaskCompletionSource<T>();
            Post(_ => { try { done.SetResult(work()); } catch (Exception e) { done.SetException(e); } }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Waits until nothing has run on the UI thread for quietMs (at most maxMs).</summary>
        public void WaitIdle(int quietMs = 300, int maxMs = 30000)
        {
            long start = Environment.TickCount64;
            while (Environment.TickCount64 - start < maxMs && (Volatile.Read(ref pending) > 0 || Environment.TickCount64 - lastWork < quietMs))
                Thread.Sleep(20);
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;

        public PlatformServices(UiThread ui) { this.ui = ui; }

        public bool IsInvokeRequired => !ui.IsCurrent;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);
        public Ticker CreateTicker() => new PhoneTicker(ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => ui.Print("open " + uri);
        public void QuitApplication() { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }
    }

    class PhoneTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public PhoneTicker(UiThread ui) { this.ui = ui; }

        protected override void EnableTimer() => timer = new Timer(_ => ui.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
