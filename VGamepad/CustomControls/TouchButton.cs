/*
 * Forms-side D-pad button whose renderer reports presses and releases through TriggerButton to the
 * MainPage.
 */
using Xamarin.Forms;

namespace VGamepad.CustomControls
{
    public class TouchButton : View
    {
        public static readonly BindableProperty TouchButtonTriggerProperty = BindableProperty.Create(nameof(TouchButtonTrigger), typeof(string), typeof(TouchButton), "");

        public string TouchButtonTrigger
        {
            get { return (string)GetValue(TouchButtonTriggerProperty); }
            set { SetValue(TouchButtonTriggerProperty, value); }
        }

        // Called by the platform renderer: state is "pressed"/"released", id the D-pad direction.
        public static void TriggerButton(string state, string id)
        {
            var page = Application.Current.MainPage as MainPage;
            // Events are dropped while the main page is not a MainPage.
            if (page != null)
            {
                page.TriggerButton(state, id);
            }
        }
    }
}
