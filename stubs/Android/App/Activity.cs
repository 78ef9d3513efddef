// Stand-in for Mono.Android (Android.App): Activity, Application, Service and the manifest
// attributes. The device drives an activity through the Perform* methods, as Android's own
// Instrumentation does. Not the real platform.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    #region Activity

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public partial class Activity : ContextWrapper
    {
        public Window Window { get; } = new Window();

        /// <summary>The theme resource last given to SetTheme.</summary>
        public int ThemeResourceId { get; private set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public virtual void SetTheme(int resid)
        {
            ThemeResourceId = resid;
        }

        public virtual void Finish()
        {
            IsFinishing = true;
        }

        #region Lifecycle callbacks

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        #endregion

        #region Host: driving the lifecycle

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        /// <summary>Coming back after PerformStop: Android calls OnRestart, then the device calls PerformStart.</summary>
        public void PerformRestart() => OnRestart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();

        public void PerformDestroy()
        {
            OnDestroy();
            IsDestroyed = true;
        }

        /// <summary>Delivers the result of an activity started for a result.</summary>
        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        #endregion
    }

    #endregion

    #region Application, Service

    public partial class Application : ContextWrapper
    {
        private static Context _context;

        /// <summary>
        /// The application context. It is created on first use; the device may set its own
        /// (host setter) before the app starts.
        /// </summary>
        public static Context Context
        {
            get => _context ??= new Application();
            set => _context = value;
        }
    }

    public abstract class Service : ContextWrapper
    {
    }

    #endregion

    #region Manifest attributes

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }

        public string Theme { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public bool MainLauncher { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    #endregion
}
