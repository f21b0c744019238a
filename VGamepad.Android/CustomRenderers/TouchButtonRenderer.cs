/*
 * Hosts a TouchMainLayout as the native view of TouchButton. Touches reported by the layout go
 * straight to the static TouchButton.TriggerButton as state and id, without touching the element,
 * while each change of the element's TouchButtonTrigger is passed to the layout's
 * ChangeTouchButton.
 */
using VGamepad.CustomControls;
using VGamepad.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TouchButton), typeof(TouchButtonRenderer))]
namespace VGamepad.Droid.CustomRenderers
{
    class TouchButtonRenderer : ViewRenderer<TouchButton, TouchMainLayout>
    {

        TouchMainLayout _TouchMainLayout;

        protected override void OnElementChanged(ElementChangedEventArgs<TouchButton> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                _TouchMainLayout = new TouchMainLayout(Context);
                SetNativeControl(_TouchMainLayout);
            }

            // Only the listener is swapped when the element is replaced; the native layout built
            // above stays in place.
            if (e.OldElement != null)
            {
                _TouchMainLayout.RemoveTouchListener();
            }

            if (e.NewElement != null)
            {
                _TouchMainLayout.AddTouchListener((state, id) =>TouchButton.TriggerButton(state, id));
            }

        }

        // Change back color
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(TouchButton.TouchButtonTrigger))
            {
                // There is no equality check here, so every change of the property reaches the
                // layout.
                ChangeTouchButton(Element.TouchButtonTrigger);
            }
        }

        public void ChangeTouchButton(string touchButton)
        {

            _TouchMainLayout.ChangeTouchButton(touchButton);
        }

    }
}
