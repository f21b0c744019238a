/*
 * Forms-side face-button pad whose renderer reports button events through TriggerXYBAButton to the
 * MainPage; GiveCoordinates holds a list of rectangles and is null by default.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace VGamepad.CustomControls
{
    public class XYBAButton : View
    {
        public static readonly BindableProperty GiveCoordinatesProperty = BindableProperty.Create(nameof(GiveCoordinates), typeof(List<Rectangle>), typeof(XYBAButton), null);

        public List<Rectangle> GiveCoordinates
        {
            get { return (List<Rectangle>)GetValue(GiveCoordinatesProperty); }
            set { SetValue(GiveCoordinatesProperty, value); }
        }

        // Called by the platform renderer: state is "pressed"/"released"/"unhighlight", id the button letters.
        public static void TriggerXYBAButton(string state, string id)
        {
            var page = Application.Current.MainPage as MainPage;
            // Events are dropped while the main page is not a MainPage.
            if (page != null)
            {
                page.TriggerXYBAButton(state, id);
            }
        }
    }
}
