/*
 * Starts the Xamarin.Forms app on a MainPage and passes sleep and resume on to it, recording the
 * sleep time so that a resume after more than 80 seconds shows ads before waking the page.
 */
using Xamarin.Forms;

namespace VGamepad
{
    public partial class App : Application
    {
        public static double Height { get; set; }
        public static double Width { get; set; }

        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }

        protected override void OnStart() {}

        System.DateTime? wentToSleep;
        MainPage mainPage = null;

        protected override void OnSleep()
        {
            try
            {
                wentToSleep = System.DateTime.Now;
                if (mainPage == null)
                    mainPage = Current.MainPage as MainPage;
                mainPage?.Sleep(false);
            }
            catch { }
        }

        protected override void OnResume()
        {
            try
            {
                // Looked up once and cached; if the root page is not a MainPage, the cast gives
                // null and the calls are skipped.
                if (mainPage == null)
                    mainPage = Current.MainPage as MainPage;
                // For example, 90 seconds asleep is more than 80, so ShowAds runs.
                if (wentToSleep != null)
                    if (System.DateTime.Now.Subtract((System.DateTime)wentToSleep).TotalSeconds > 80)
                        mainPage?.ShowAds();
                mainPage?.WakeUp(false);
            }
            catch { }
        }
    }
}
