// Stand-in for Xamarin.Forms.Platform.Android: Xamarin.Forms.Forms (Init, ViewInitialized) and the
// platform services it installs. Not the real library: Xamarin.Forms runs on the device program's
// main loop (the SynchronizationContext of the thread that calls Init), animations finish at once
// and nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    #region Forms

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity given to the last Init.</summary>
        public static Context Context { get; private set; }

        public static event EventHandler<ViewInitializedEventArgs> ViewInitialized;

        /// <summary>
        /// Sets Device.PlatformServices to services running on the calling thread's loop, registers
        /// the system resources and scans the loaded assemblies for [assembly: ExportRenderer] and
        /// [assembly: Dependency], as on a phone.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }

            Device.PlatformServices = new PlatformServices(SynchronizationContext.Current);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Color.SetAccent(Color.FromHex("#3F51B5"));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        internal static void SendViewInitialized(VisualElement element, AView nativeView)
        {
            ViewInitialized?.Invoke(element, new ViewInitializedEventArgs { View = element, NativeView = nativeView });
        }
    }

    public class ViewInitializedEventArgs : EventArgs
    {
        public VisualElement View { get; internal set; }

        public AView NativeView { get; internal set; }
    }

    /// <summary>Names the renderer the platform creates for elements of a type.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    #endregion

    #region Platform services

    internal sealed class PlatformServices : IPlatformServices
    {
        private readonly SynchronizationContext _main;
        private readonly int _mainThread = Environment.CurrentManagedThreadId;
        private static readonly HttpClient Http = new HttpClient();

        public PlatformServices(SynchronizationContext main) => _main = main ?? throw new InvalidOperationException("Forms.Init must run on the main thread");

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != _mainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _main.Post(_ => action(), null);

        /// <summary>Calls back on the main loop after each interval until the callback returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new InstantTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        private static readonly Dictionary<NamedSize, double> NamedSizes = new Dictionary<NamedSize, double>
        {
            [NamedSize.Micro] = 10, [NamedSize.Small] = 14, [NamedSize.Medium] = 17, [NamedSize.Large] = 22, [NamedSize.Body] = 16,
            [NamedSize.Caption] = 12, [NamedSize.Header] = 96, [NamedSize.Title] = 24, [NamedSize.Subtitle] = 16
        };

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => NamedSizes.TryGetValue(size, out var points) ? points : 14;

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

        /// <summary>Asks Android to view the address, as Device.OpenUri does on a phone.</summary>
        public void OpenUriAction(Uri uri) => Forms.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void QuitApplication() => (Forms.Context as global::Android.App.Activity)?.Finish();

        /// <summary>A rough text size (8 by 20 units a character) so that layouts get non-zero bounds.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
            var width = Math.Min(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, 8 * (text?.Length ?? 4));
            return new SizeRequest(new Size(width, 20));
        }
    }

    /// <summary>A ticker that never ticks: with SystemEnabled false Forms ends every animation at once.</summary>
    internal sealed class InstantTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer() { }

        protected override void DisableTimer() { }
    }

    /// <summary>A 1080 x 1920 phone at 420 dpi.</summary>
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(411, 731);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>No system styles: the app names none of Device.Styles.</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The application's own storage: a folder under the local application data folder.</summary>
    internal sealed class IsolatedStorage : IIsolatedStorageFile
    {
        private static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".isolated-storage");

        private static string Full(string path) => Path.Combine(Directory.CreateDirectory(Root).FullName, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    #endregion
}
