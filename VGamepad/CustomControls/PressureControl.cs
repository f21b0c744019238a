/*
 * Forms-side pressure surface: the renderer stores the pressure in Force and calls
 * InterpretPressure, which has the MainPage read it.
 */
using Xamarin.Forms;

namespace VGamepad.CustomControls
{
    public class PressureControl : View
    {
        public static readonly BindableProperty ForceProperty = BindableProperty.Create(nameof(Force), typeof(double), typeof(PressureControl), 0.0);

        public double Force
        {
            get { return (double)GetValue(ForceProperty); }
            set { SetValue(ForceProperty, value); }
        }

        // Called by the platform renderer when the pressure on the control changes.
        public static void InterpretPressure(string classId)
        {
            var page = Application.Current.MainPage as MainPage;
            if (page == null)
            {
                return;
            }
            // Only "PressureControl2" selects the second control; any other id, null included,
            // selects the first.
            if (classId == "PressureControl2")
            {
                page.GetPressureData2();
            }
            else
            {
                page.GetPressureData();
            }
        }
    }
}
