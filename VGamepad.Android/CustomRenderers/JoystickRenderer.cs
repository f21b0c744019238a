/*
 * Hosts a JoystickMainLayout as the native view of JoystickControl and links the two both ways.
 * Touch reports from the layout are copied into the element's properties and then passed to the
 * static JoystickControl.InterpretJoystick with the element's ClassId; changes to StickName or
 * StickPosition on the element are pushed back into the layout.
 */
using VGamepad.CustomControls;
using VGamepad.Droid.CustomRenderers;
using VGamepad.Droid.JoystickAndroidCustomControl;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JoystickControl), typeof(JoystickRenderer))]
namespace VGamepad.Droid.CustomRenderers
{
    class JoystickRenderer : ViewRenderer<JoystickControl, JoystickMainLayout>
    {

        JoystickMainLayout _JoystickMainLayout;

        protected override void OnElementChanged(ElementChangedEventArgs<JoystickControl> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                _JoystickMainLayout = new JoystickMainLayout(Context);
                SetNativeControl(_JoystickMainLayout);
            }

            // When the element is replaced the listener is dropped and a new one attached for the
            // new element; the layout itself is kept.
            if (e.OldElement != null)
            {
                _JoystickMainLayout.RemoveTouchListener();
            }

            if (e.NewElement != null)
            {
                _JoystickMainLayout.AddTouchListener((xposition, yposition, distance, angle, force, stickName) =>
                {
                    // The lambda reads Element when a touch arrives, not e.NewElement, so it
                    // writes to whichever element the renderer holds at that moment.
                    Element.Xposition = xposition;
                    Element.Yposition = yposition;
                    Element.Distance = distance;
                    Element.Angle = angle;
                    Element.Force = force;
                    Element.StickName = stickName;
                    JoystickControl.InterpretJoystick(Element.ClassId);
                });
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if(e.PropertyName == nameof(JoystickControl.StickName))
            {
                // Calls into the layout only when its current value differs, so setting the same
                // value again does nothing.
                if(Element.StickName != _JoystickMainLayout.stickName)
                ChangeStick(Element.StickName);
            }

            if (e.PropertyName == nameof(JoystickControl.StickPosition))
            {
                if(Element.StickPosition != _JoystickMainLayout.stickPosition)
                MoveStick(Element.StickPosition);
            }
        }

        public void ChangeStick(string stickName)
        {

            _JoystickMainLayout.ChangeStick(stickName);
        }

        public void MoveStick(string stickPosition)
        {

            _JoystickMainLayout.MoveStick(stickPosition);
        }


    }
}
