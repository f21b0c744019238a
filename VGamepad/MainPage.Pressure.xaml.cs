/*
 * Part of MainPage that handles the pressure controls and two toolbar buttons. ExtractPressureData
 * copies a control's Force into the shared force field and, while the socket is connected, sends
 * it as "name,force". It then redraws that control's canvas and, while reArrange is set, calls
 * PressureControlSelected with 1 or 2. ProcessInput and ProcessInput2 map each control's force
 * onto its sweep-angle slider, and the CreateGauge methods hand off to the canvas paint methods.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        private void ExtractPressureData(string controlName)
        {
            try
            {
                if (controlName == "PressureControl2")
                {
                    force = PressureControl2.Force;
                }
                else
                {
                    force = PressureControl.Force;
                }
                if (clientSocket != null && clientSocket.Connected == true)
                {
                    // For example, a force of 0.5 on the second control sends
                    // "PressureControl2,0.5", with the number formatted in the current culture.
                    StartCommunicating(controlName + "," + force);
                }
                if (controlName == "PressureControl2")
                {
                    canvas2.InvalidateSurface();
                }
                else
                {
                    canvas.InvalidateSurface();
                }
                if (reArrange == true)
                {
                    if (controlName == "PressureControl2")
                    {
                        PressureControlSelected(2);
                    }
                    else
                    {
                        PressureControlSelected(1);
                    }
                }
            }
            catch
            {
            }
        }

        private void ProcessInput()
        {
            // For example, a force of 0.5 with a sweepAngle of 270 sets the slider to 135.
            sweepAngleSlider1.Value = sweepAngle * PressureControl.Force;
        }

        private void ProcessInput2()
        {
            sweepAngleSlider2.Value = sweepAngle * PressureControl2.Force;
        }

        private Task CreateGauge()
        {
            return CanvasView_PaintSurface();
        }

        private Task CreateGauge2()
        {
            return CanvasView2_PaintSurface();
        }

        private void Setting_Clicked(object sender, EventArgs e)
        {
            if (MyLayout.IsVisible)
            {
                HideMyLayout();
            }
            else
            {
                ShowMyLayout();
            }
        }

        private void Sticks_Clicked(object sender, EventArgs e)
        {
            StickGallery.IsVisible = true;
            ShowStickLayout();
        }
    }
}
