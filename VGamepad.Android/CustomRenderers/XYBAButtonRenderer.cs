/*
 * Renders the XYBAButton control with an XYBAMainLayout, creating the native view only when none
 * exists yet. Touch reports from the layout go to the static XYBAButton.TriggerXYBAButton as
 * (state, id), and changes to GiveCoordinates are passed into the layout.
 */
using System.Collections.Generic;
using VGamepad.CustomControls;
using VGamepad.Droid.CustomRenderers;
using VGamepad.Droid.JoystickAndroidCustomControl;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(XYBAButton), typeof(XYBAButtonRenderer))]
namespace VGamepad.Droid.CustomRenderers
{
    internal class XYBAButtonRenderer : ViewRenderer<XYBAButton, XYBAMainLayout>
    {
        private XYBAMainLayout _XYBAMainLayout;

        protected override void OnElementChanged(ElementChangedEventArgs<XYBAButton> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                _XYBAMainLayout = new XYBAMainLayout(Context);
                SetNativeControl(_XYBAMainLayout);
            }

            // This check runs before the NewElement branch, so when the element is swapped, the
            // old listener is removed before the new one is added.
            if (e.OldElement != null)
            {
                _XYBAMainLayout.RemoveTouchListener();
            }
            if (e.NewElement != null)
            {
                _XYBAMainLayout.AddTouchListener((string state, string id) =>
                {
                    XYBAButton.TriggerXYBAButton(state, id);
                });
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // GiveCoordinates is the only property handled here, and the element's current list is
            // passed on whole.
            if (e.PropertyName == "GiveCoordinates")
            {
                ChangeTouchButton(Element.GiveCoordinates);
            }
        }

        public void ChangeTouchButton(List<Rectangle> coordinates)
        {
            _XYBAMainLayout.GiveCoordinates(coordinates);
        }
    }
}
