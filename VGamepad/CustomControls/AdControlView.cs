using Xamarin.Forms;

namespace VGamepad.CustomControls
{
    // The banner ad's place on the page; AdViewRenderer puts the ad in it.
    public class AdControlView : View
    {
    }
}
