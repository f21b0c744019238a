/*
 * Hosts a PressureMainLayout as the native view of PressureControl. Each force value the layout
 * reports is stored in the element's Force and then handed to the static
 * PressureControl.InterpretPressure with the element's ClassId; the listener moves from the old
 * element to the new one when the element changes, while the layout is created only once.
 */
using VGamepad.CustomControls;
using VGamepad.Droid.CustomRenderers;
using VGamepad.Droid.PressureAndroidCustomControl;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(PressureControl), typeof(PressureRenderer))]
namespace VGamepad.Droid.CustomRenderers
{
    class PressureRenderer : ViewRenderer<PressureControl, PressureMainLayout>
    {

        PressureMainLayout _PressureMainLayout;

        protected override void OnElementChanged(ElementChangedEventArgs<PressureControl> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                _PressureMainLayout = new PressureMainLayout(Context);
                SetNativeControl(_PressureMainLayout);
            }

            if (e.OldElement != null)
            {

                _PressureMainLayout.RemoveTouchListener();
            }
            if (e.NewElement != null)
            {
                _PressureMainLayout.AddTouchListener((force) =>
                {
                    Element.Force = force;
                    PressureControl.InterpretPressure(Element.ClassId);
                });

            }
        }
    }
}
