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
        int pending, operations;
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

        // async void methods (the app's event handlers) started on this thread, not yet finished
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            lastWork = Environment.TickCount64;
            Interlocked.Decrement(ref operations);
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

        /// <summary>
        /// Waits (at most maxMs) until the app's handlers have finished, or wait for the user, and
        /// nothing has run on the UI thread for quietMs.
        /// </summary>
        public void WaitIdle(Func<bool> waitingForUser, int quietMs = 200, int maxMs = 20000)
        {
            long start = Environment.TickCount64;
            while (Environment.TickCount64 - start < maxMs && (Volatile.Read(ref pending) > 0
                || Volatile.Read(ref operations) > 0 && !waitingForUser() || Environment.TickCount64 - lastWork < quietMs))
                Thread.Sleep(20);
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;

        public PlatformServices(UiThread ui) { this.ui = ui; }

        public bool IsInvokeRequired => !ui.IsCurrent;
        /// <summary>
        /// The theme is always Light here, whatever the machine's setting; Xamarin.Forms on Android
        /// reads it from the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);
        public Ticker CreateTicker() => new PhoneTicker(ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Every NamedSize gives 14 here and the element type is ignored; on Android, Xamarin.Forms
        /// gives each NamedSize its own size.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        /// <summary>
        /// Every view measures 100 by 20 here, whatever its content and constraints, where Android
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
        /// <summary>
        /// Opening a link only prints it here; on Android it starts an activity that views the
        /// address.
        /// </summary>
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

        /// <summary>
        /// Frames come from a 16 ms timer posted to the UI thread here, not from the platform's
        /// animation frames as on Android.
        /// </summary>
        protected override void EnableTimer() => timer = new Timer(_ => ui.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    /// <summary>The app's own storage (the image cache), in the local application-data folder.</summary>
    class AppStore : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "store", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
