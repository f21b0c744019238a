using Xamarin.Forms;

namespace VGamepad.CustomControls
{
    // A side panel of the page (settings, stick gallery).
    public class PanelView : ContentView
    {
        /// <summary>
        /// Only hides the panel; its content and state stay for the next opening.
        /// </summary>
        public void CloseView()
        {
            IsVisible = false;
        }
    }
}
