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
        MainPage obj = null;

        protected override void OnSleep()
        {
            try
            {
                wentToSleep = System.DateTime.Now;
                if (obj == null)
                    obj = Current.MainPage as MainPage;
                obj?.Sleep(false);
            }
            catch { }
        }

        protected override void OnResume()
        {
            try
            {
                if (obj == null)
                    obj = Current.MainPage as MainPage;
                if (wentToSleep != null)
                    if (System.DateTime.Now.Subtract((System.DateTime)wentToSleep).TotalSeconds > 80)
                        obj?.ShowAds();
                obj?.WakeUp(false);
            }
            catch { }
        }
    }
}
