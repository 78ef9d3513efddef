// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity, the activity that hosts a
// Xamarin.Forms application. Not the real library. It derives from the Android stand-in's Activity
// and maps the activity's lifecycle onto the application: the first start sends Start, a start after
// a stop sends Resume, a stop sends Sleep. Back goes to the shown pages first.
using System;
using Android.App;
using Android.OS;
using Application = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        #region Application

        private Application _application;
        private bool _created;
        private bool _startSent;
        private bool _sleeping;

        /// <summary>Layout resources of the tab bar and toolbar; kept, nothing is inflated.</summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The platform showing the loaded application's pages (null before LoadApplication).</summary>
        public FormsPlatform Platform { get; private set; }

        /// <summary>Makes the application current and its main page the one shown.</summary>
        protected void LoadApplication(Application application)
        {
            if (!_created)
            {
                throw new InvalidOperationException("Activity OnCreate was not called prior to loading the application. Did you forget a base.OnCreate call?");
            }

            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            Platform?.Dispose();
            Platform = new FormsPlatform(this, application);
        }

        #endregion

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _created = true;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_startSent)
            {
                _startSent = true;
                _application.SendStart();
            }
            else if (_application != null && _sleeping)
            {
                _sleeping = false;
                _application.SendResume();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            Platform?.Update();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_startSent && !_sleeping)
            {
                _sleeping = true;
                _application.SendSleep();
            }
        }

        protected override void OnDestroy()
        {
            Platform?.Dispose();
            base.OnDestroy();
        }

        /// <summary>The shown pages handle Back first (pop a page or a modal); otherwise the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (Platform == null || !Platform.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }

        #endregion
    }
}
