// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity (replacement written for this project): loads the Forms application into the stand-in activity and forwards its lifecycle.
using System;
using Android.OS;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        enum State
        {
            None,
            Create,
            Start,
            Restart,
            Resume,
            Pause,
            Stop,
            Destroy
        }

        State previousState, currentState;
        Application application;

        /// <summary>
        /// This stub only stores these values; Xamarin.Forms uses these layout resources to build
        /// the activity's tab bar and toolbar.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        // Lays the main page out to the display (dp), creates the exported renderers for its elements (also those added later), then OnAppearing.
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            // The main page is read once here; Xamarin.Forms also follows later changes to
            // Application.MainPage, which this stub does not.
            Page page = application.MainPage;
            var metrics = Resources.DisplayMetrics;
            page.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
            var root = new PlatformRootView(this);
            ((ViewGroup)Window.DecorView).AddView(root);
            foreach (Element element in page.Descendants())
            {
                Platform.CreateRenderer(element, this, root);
            }
            page.DescendantAdded += (sender, e) =>
            {
                Platform.CreateRenderer(e.Element, this, root);
                foreach (Element element in e.Element.Descendants())
                {
                    Platform.CreateRenderer(element, this, root);
                }
            };
            page.SendAppearing();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetState(State.Create);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(State.Start);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(State.Restart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetState(State.Resume);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(State.Pause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(State.Stop);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SetState(State.Destroy);
        }

        // As Xamarin: Create then Start starts the app, Restart then Start resumes it, Pause then Stop puts it to sleep.
        void SetState(State state)
        {
            previousState = currentState;
            currentState = state;
            if (application == null)
            {
                return;
            }
            if (previousState == State.Create && state == State.Start)
            {
                application.SendStart();
            }
            else if (previousState == State.Restart && state == State.Start)
            {
                application.SendResume();
            }
            else if (previousState == State.Pause && state == State.Stop)
            {
                application.SendSleep();
            }
        }
    }
}
