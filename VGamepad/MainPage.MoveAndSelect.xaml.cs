/*
 * Lets the user rearrange the on-screen gamepad. A selection step marks one control by halving its
 * opacity and tinting it with color: a face or shoulder button, a pressure canvas, the Navigation
 * touch control or a joystick. HandleMove then nudges or resizes that control by changeUnit,
 * according to the ClassId of moveButton. Each selection first calls SaveCustomCoordinates(false)
 * and clears the other kinds of selection, so HandleMove normally finds only one selected field.
 * Positions are written back to AbsoluteLayout as fractions of the free screen space, with
 * AutoSize width and height, so a control's size comes from its WidthRequest and HeightRequest.
 * Pressure canvases drag a paired trigger button and canvas along with them, joystick moves are
 * followed by MoveJoyCenterButtons, and MoveButtonReleased stops loopTimer.
 */
using Acr.UserDialogs;
using Plugin.DeviceSensors;
using Plugin.StoreReview;
using SkiaSharp;
using System;
using System.Linq;
using VGamepad.CustomControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VGamepad
{
    [XamlFilePath("MainPage.xaml")]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Acts on the first non-null selection, checked in the order button, canvas, touch
        /// control, joystick, and reads the command from moveButton.ClassId. The case labels are
        /// matched exactly, so UP must be upper case while Down, Left, Right, Enlarge and Shrink
        /// are mixed case. Any other ClassId changes no bounds. With nothing selected the method
        /// does nothing at all, not even hiding the hints.
        /// </summary>
        private void HandleMove()
        {
            if (selectedButton != null)
            {
                // Both arrange hints are hidden as soon as a selected control is adjusted,
                // whatever the command turns out to be.
                ArrangeInfo.IsVisible = false;
                ArrangeInfo2.IsVisible = false;
                // Each directional case follows the same three steps: read the current pixel
                // bounds, offset one coordinate by changeUnit, and convert to proportional layout
                // bounds.
                switch (moveButton.ClassId)
                {
                    case "UP":
                        // Example: a button at X 350, Y 200, width 100, height 50 on an 800 by 450
                        // screen with changeUnit 10 gets a target Y of 190. Its stored position is
                        // 350/(800-100) = 0.5 and 190/(450-50) = 0.475.
                        var startBounds = selectedButton.Bounds;
                        var TargetBound = new Rectangle(startBounds.X, startBounds.Y - changeUnit, startBounds.Width, startBounds.Height);
                        // Dividing by the screen size minus the control size turns a pixel offset
                        // into a fraction of the room left for the control. AutoSize leaves the
                        // size to WidthRequest and HeightRequest instead of fixing it in the
                        // bounds.
                        var newbounds = new Rectangle(TargetBound.X / (screenWidth - TargetBound.Width), TargetBound.Y / (screenHeight - TargetBound.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedButton, newbounds);
                        if (noBackground) SetImageOnButton(selectedButton);
                        break;
                    case "Down":
                        var startBoundsD = selectedButton.Bounds;
                        // Same conversion as UP, with Y increased, so the control moves down the
                        // screen.
                        var TargetBoundD = new Rectangle(startBoundsD.X, startBoundsD.Y + changeUnit, startBoundsD.Width, startBoundsD.Height);
                        var newboundsD = new Rectangle(TargetBoundD.X / (screenWidth - TargetBoundD.Width), TargetBoundD.Y / (screenHeight - TargetBoundD.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedButton, newboundsD);
                        if (noBackground) SetImageOnButton(selectedButton);
                        break;
                    case "Left":
                        var startBoundsL = selectedButton.Bounds;
                        // X is reduced by changeUnit. The Y fraction is recomputed from the
                        // unchanged current Y.
                        var TargetBoundL = new Rectangle(startBoundsL.X - changeUnit, startBoundsL.Y, startBoundsL.Width, startBoundsL.Height);
                        var newboundsL = new Rectangle(TargetBoundL.X / (screenWidth - TargetBoundL.Width), TargetBoundL.Y / (screenHeight - TargetBoundL.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedButton, newboundsL);
                        if (noBackground) SetImageOnButton(selectedButton);
                        break;
                    case "Right":
                        var startBoundsR = selectedButton.Bounds;
                        // X grows by changeUnit, moving the control to the right.
                        var TargetBoundR = new Rectangle(startBoundsR.X + changeUnit, startBoundsR.Y, startBoundsR.Width, startBoundsR.Height);
                        var newboundsR = new Rectangle(TargetBoundR.X / (screenWidth - TargetBoundR.Width), TargetBoundR.Y / (screenHeight - TargetBoundR.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedButton, newboundsR);
                        if (noBackground) SetImageOnButton(selectedButton);
                        break;
                    case "Enlarge":
                        // The Touchpad button is never resized. Returning here also skips the
                        // noBackground image refresh at the end of the method.
                        if (selectedButton.Text == "Touchpad")
                            return;
                        // The new request is built from the rendered Width and Height, not from
                        // the previous request, so each step adds changeUnit to the size currently
                        // on screen.
                        selectedButton.WidthRequest = selectedButton.Width + changeUnit;
                        selectedButton.HeightRequest = selectedButton.Height + changeUnit;
                        // CornerRadius grows along with the size. The int cast drops any fraction
                        // of changeUnit, so a step of 2.5 adds 2 to the radius.
                        selectedButton.CornerRadius = selectedButton.CornerRadius + (int)changeUnit;
                        if (noBackground) SetImageOnButton(selectedButton);
                        break;
                    case "Shrink":
                        if (selectedButton.Text == "Touchpad")
                            return;
                        // Mirrors Enlarge with the step subtracted. No lower bound is checked, so
                        // every press keeps subtracting changeUnit from width, height and
                        // CornerRadius.
                        selectedButton.WidthRequest = selectedButton.Width - changeUnit;
                        selectedButton.HeightRequest = selectedButton.Height - changeUnit;
                        selectedButton.CornerRadius = selectedButton.CornerRadius - (int)changeUnit;
                        if (noBackground) SetImageOnButton(selectedButton);
                        break;
                    default:
                        break;
                }
                // Runs after any command that did not return early, including an unmatched
                // ClassId.
                if (noBackground) SetImageOnButton(selectedButton);
            }
            else if (selectedCanvas != null)
            {
                ArrangeInfo.IsVisible = false;
                ArrangeInfo2.IsVisible = false;
                // A pressure canvas moves as a group. The selected canvas moves first, then either
                // LT and canvas2 or RT and canvas, each by the same changeUnit, so the three keep
                // their relative offsets.
                switch (moveButton.ClassId)
                {
                    case "UP":
                        var startBounds = selectedCanvas.Bounds;
                        var TargetBound = new Rectangle(startBounds.X, startBounds.Y - changeUnit, startBounds.Width, startBounds.Height);
                        var newbounds = new Rectangle(TargetBound.X / (screenWidth - TargetBound.Width), TargetBound.Y / (screenHeight - TargetBound.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedCanvas, newbounds);

                        // A ClassId containing the character 2 picks the LT and canvas2 pair;
                        // every other ClassId picks RT and canvas. A null ClassId would throw at
                        // this Contains call.
                        if (selectedCanvas.ClassId.Contains("2"))
                        {
                            // Each partner uses its own bounds and size in the conversion, because
                            // a different width or height gives a different divisor for the same
                            // pixel shift.
                            var startboundsLT = LT.Bounds;
                            var TargetBoundLT = new Rectangle(startboundsLT.X, startboundsLT.Y - changeUnit, startboundsLT.Width, startboundsLT.Height);
                            var newboundsLT = new Rectangle(TargetBoundLT.X / (screenWidth - TargetBoundLT.Width), TargetBoundLT.Y / (screenHeight - TargetBoundLT.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(LT, newboundsLT);

                            var startboundscanvas2 = canvas2.Bounds;
                            var TargetBoundcanvas2 = new Rectangle(startboundscanvas2.X, startboundscanvas2.Y - changeUnit, startboundscanvas2.Width, startboundscanvas2.Height);
                            var newboundscanvas2 = new Rectangle(TargetBoundcanvas2.X / (screenWidth - TargetBoundcanvas2.Width), TargetBoundcanvas2.Y / (screenHeight - TargetBoundcanvas2.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(canvas2, newboundscanvas2);

                            // Only the trigger button is refreshed here. The selected canvas is
                            // refreshed after the switch.
                            if (noBackground) SetImageOnButton(LT);
                        }
                        else
                        {
                            // The RT and canvas pair gets the same upward shift that the LT pair
                            // gets in the branch above.
                            var startboundsRT = RT.Bounds;
                            var TargetBoundRT = new Rectangle(startboundsRT.X, startboundsRT.Y - changeUnit, startboundsRT.Width, startboundsRT.Height);
                            var newboundsRT = new Rectangle(TargetBoundRT.X / (screenWidth - TargetBoundRT.Width), TargetBoundRT.Y / (screenHeight - TargetBoundRT.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(RT, newboundsRT);

                            var startboundscanvas = canvas.Bounds;
                            var TargetBoundcanvas = new Rectangle(startboundscanvas.X, startboundscanvas.Y - changeUnit, startboundscanvas.Width, startboundscanvas.Height);
                            var newboundscanvas = new Rectangle(TargetBoundcanvas.X / (screenWidth - TargetBoundcanvas.Width), TargetBoundcanvas.Y / (screenHeight - TargetBoundcanvas.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(canvas, newboundscanvas);

                            if (noBackground) SetImageOnButton(RT);
                        }
                        
                        break;
                    case "Down":
                        // Down shifts the canvas and its pair by +changeUnit in Y, in the same
                        // order as UP.
                        var startBoundsD = selectedCanvas.Bounds;
                        var TargetBoundD = new Rectangle(startBoundsD.X, startBoundsD.Y + changeUnit, startBoundsD.Width, startBoundsD.Height);
                        var newboundsD = new Rectangle(TargetBoundD.X / (screenWidth - TargetBoundD.Width), TargetBoundD.Y / (screenHeight - TargetBoundD.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedCanvas, newboundsD);

                        // Same pair choice as in UP: the character 2 in the ClassId picks LT and
                        // canvas2.
                        if (selectedCanvas.ClassId.Contains("2"))
                        {
                            var startboundsLT = LT.Bounds;
                            var TargetBoundLT = new Rectangle(startboundsLT.X, startboundsLT.Y + changeUnit, startboundsLT.Width, startboundsLT.Height);
                            var newboundsLT = new Rectangle(TargetBoundLT.X / (screenWidth - TargetBoundLT.Width), TargetBoundLT.Y / (screenHeight - TargetBoundLT.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(LT, newboundsLT);

                            var startboundscanvas2 = canvas2.Bounds;
                            var TargetBoundcanvas2 = new Rectangle(startboundscanvas2.X, startboundscanvas2.Y + changeUnit, startboundscanvas2.Width, startboundscanvas2.Height);
                            var newboundscanvas2 = new Rectangle(TargetBoundcanvas2.X / (screenWidth - TargetBoundcanvas2.Width), TargetBoundcanvas2.Y / (screenHeight - TargetBoundcanvas2.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(canvas2, newboundscanvas2);

                            if (noBackground) SetImageOnButton(LT);
                        }
                        else
                        {
                            var startboundsRT = RT.Bounds;
                            var TargetBoundRT = new Rectangle(startboundsRT.X, startboundsRT.Y + changeUnit, startboundsRT.Width, startboundsRT.Height);
                            var newboundsRT = new Rectangle(TargetBoundRT.X / (screenWidth - TargetBoundRT.Width), TargetBoundRT.Y / (screenHeight - TargetBoundRT.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(RT, newboundsRT);

                            var startboundscanvas = canvas.Bounds;
                            var TargetBoundcanvas = new Rectangle(startboundscanvas.X, startboundscanvas.Y + changeUnit, startboundscanvas.Width, startboundscanvas.Height);
                            var newboundscanvas = new Rectangle(TargetBoundcanvas.X / (screenWidth - TargetBoundcanvas.Width), TargetBoundcanvas.Y / (screenHeight - TargetBoundcanvas.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(canvas, newboundscanvas);

                            if (noBackground) SetImageOnButton(RT);
                        }
                        
                        break;
                    case "Left":
                        // Left moves all three controls by -changeUnit in X.
                        var startBoundsL = selectedCanvas.Bounds;
                        var TargetBoundL = new Rectangle(startBoundsL.X - changeUnit, startBoundsL.Y, startBoundsL.Width, startBoundsL.Height);
                        var newboundsL = new Rectangle(TargetBoundL.X / (screenWidth - TargetBoundL.Width), TargetBoundL.Y / (screenHeight - TargetBoundL.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedCanvas, newboundsL);

                        // The pair is chosen the same way as for the vertical moves.
                        if (selectedCanvas.ClassId.Contains("2"))
                        {
                            var startboundsLT = LT.Bounds;
                            var TargetBoundLT = new Rectangle(startboundsLT.X - changeUnit, startboundsLT.Y, startboundsLT.Width, startboundsLT.Height);
                            var newboundsLT = new Rectangle(TargetBoundLT.X / (screenWidth - TargetBoundLT.Width), TargetBoundLT.Y / (screenHeight - TargetBoundLT.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(LT, newboundsLT);

                            var startboundscanvas2 = canvas2.Bounds;
                            var TargetBoundcanvas2 = new Rectangle(startboundscanvas2.X - changeUnit, startboundscanvas2.Y, startboundscanvas2.Width, startboundscanvas2.Height);
                            var newboundscanvas2 = new Rectangle(TargetBoundcanvas2.X / (screenWidth - TargetBoundcanvas2.Width), TargetBoundcanvas2.Y / (screenHeight - TargetBoundcanvas2.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(canvas2, newboundscanvas2);

                            if (noBackground) SetImageOnButton(LT);
                        }
                        else
                        {
                            var startboundsRT = RT.Bounds;
                            var TargetBoundRT = new Rectangle(startboundsRT.X - changeUnit, startboundsRT.Y, startboundsRT.Width, startboundsRT.Height);
                            var newboundsRT = new Rectangle(TargetBoundRT.X / (screenWidth - TargetBoundRT.Width), TargetBoundRT.Y / (screenHeight - TargetBoundRT.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(RT, newboundsRT);

                            var startboundscanvas = canvas.Bounds;
                            var TargetBoundcanvas = new Rectangle(startboundscanvas.X - changeUnit, startboundscanvas.Y, startboundscanvas.Width, startboundscanvas.Height);
                            var newboundscanvas = new Rectangle(TargetBoundcanvas.X / (screenWidth - TargetBoundcanvas.Width), TargetBoundcanvas.Y / (screenHeight - TargetBoundcanvas.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(canvas, newboundscanvas);

                            if (noBackground) SetImageOnButton(RT);
                        }
                        
                        break;
                    case "Right":
                        // Right moves all three controls by +changeUnit in X.
                        var startBoundsR = selectedCanvas.Bounds;
                        var TargetBoundR = new Rectangle(startBoundsR.X + changeUnit, startBoundsR.Y, startBoundsR.Width, startBoundsR.Height);
                        var newboundsR = new Rectangle(TargetBoundR.X / (screenWidth - TargetBoundR.Width), TargetBoundR.Y / (screenHeight - TargetBoundR.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedCanvas, newboundsR);

                        if (selectedCanvas.ClassId.Contains("2"))
                        {
                            var startboundsLT = LT.Bounds;
                            var TargetBoundLT = new Rectangle(startboundsLT.X + changeUnit, startboundsLT.Y, startboundsLT.Width, startboundsLT.Height);
                            var newboundsLT = new Rectangle(TargetBoundLT.X / (screenWidth - TargetBoundLT.Width), TargetBoundLT.Y / (screenHeight - TargetBoundLT.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(LT, newboundsLT);

                            var startboundscanvas2 = canvas2.Bounds;
                            var TargetBoundcanvas2 = new Rectangle(startboundscanvas2.X + changeUnit, startboundscanvas2.Y, startboundscanvas2.Width, startboundscanvas2.Height);
                            var newboundscanvas2 = new Rectangle(TargetBoundcanvas2.X / (screenWidth - TargetBoundcanvas2.Width), TargetBoundcanvas2.Y / (screenHeight - TargetBoundcanvas2.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(canvas2, newboundscanvas2);

                            if (noBackground) SetImageOnButton(LT);
                        }
                        else
                        {
                            var startboundsRT = RT.Bounds;
                            var TargetBoundRT = new Rectangle(startboundsRT.X + changeUnit, startboundsRT.Y, startboundsRT.Width, startboundsRT.Height);
                            var newboundsRT = new Rectangle(TargetBoundRT.X / (screenWidth - TargetBoundRT.Width), TargetBoundRT.Y / (screenHeight - TargetBoundRT.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(RT, newboundsRT);

                            var startboundscanvas = canvas.Bounds;
                            var TargetBoundcanvas = new Rectangle(startboundscanvas.X + changeUnit, startboundscanvas.Y, startboundscanvas.Width, startboundscanvas.Height);
                            var newboundscanvas = new Rectangle(TargetBoundcanvas.X / (screenWidth - TargetBoundcanvas.Width), TargetBoundcanvas.Y / (screenHeight - TargetBoundcanvas.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                            AbsoluteLayout.SetLayoutBounds(canvas, newboundscanvas);

                            if (noBackground) SetImageOnButton(RT);
                        }
                        break;
                    case "Enlarge":
                        // Enlarge grows the selected canvas, its paired canvas and the paired
                        // trigger button by the same step. Only the trigger's CornerRadius
                        // changes, by the truncated step. The Touchpad check used for buttons does
                        // not apply here.
                        selectedCanvas.WidthRequest = selectedCanvas.Width + changeUnit;
                        selectedCanvas.HeightRequest = selectedCanvas.Height + changeUnit;

                        if (selectedCanvas.ClassId.Contains("2"))
                        {
                            // canvas2 grows from its rendered size, in the same way as the
                            // selected canvas above.
                            canvas2.WidthRequest = canvas2.Width + changeUnit;
                            canvas2.HeightRequest = canvas2.Height + changeUnit;

                            LT.WidthRequest = LT.Width + changeUnit;
                            LT.HeightRequest = LT.Height + changeUnit;
                            LT.CornerRadius = LT.CornerRadius + (int)changeUnit;

                            if (noBackground) SetImageOnButton(LT);
                        }
                        else
                        {
                            // The RT side grows canvas and RT instead of canvas2 and LT.
                            canvas.WidthRequest = canvas.Width + changeUnit;
                            canvas.HeightRequest = canvas.Height + changeUnit;

                            RT.WidthRequest = RT.Width + changeUnit;
                            RT.HeightRequest = RT.Height + changeUnit;
                            RT.CornerRadius = RT.CornerRadius + (int)changeUnit;

                            if (noBackground) SetImageOnButton(RT);
                        }
                        
                        break;
                    case "Shrink":
                        // Shrink applies the same three-control change with the step subtracted,
                        // again without a lower bound.
                        selectedCanvas.WidthRequest = selectedCanvas.Width - changeUnit;
                        selectedCanvas.HeightRequest = selectedCanvas.Height - changeUnit;

                        if (selectedCanvas.ClassId.Contains("2"))
                        {
                            canvas2.WidthRequest = canvas2.Width - changeUnit;
                            canvas2.HeightRequest = canvas2.Height - changeUnit;

                            LT.WidthRequest = LT.Width - changeUnit;
                            LT.HeightRequest = LT.Height - changeUnit;
                            LT.CornerRadius = LT.CornerRadius - (int)changeUnit;

                            if (noBackground) SetImageOnButton(LT);
                        }
                        else
                        {
                            // On the RT side, canvas and RT shrink instead.
                            canvas.WidthRequest = canvas.Width - changeUnit;
                            canvas.HeightRequest = canvas.Height - changeUnit;

                            RT.WidthRequest = RT.Width - changeUnit;
                            RT.HeightRequest = RT.Height - changeUnit;
                            RT.CornerRadius = RT.CornerRadius - (int)changeUnit;

                            if (noBackground) SetImageOnButton(RT);
                        }
                        break;
                    default:
                        break;
                }
                
                // The selected canvas itself is refreshed after any command when noBackground is
                // set.
                if (noBackground) SetImageOnButton(selectedCanvas);
            }
            else if (selectedTouchButton != null)
            {
                ArrangeInfo.IsVisible = false;
                ArrangeInfo2.IsVisible = false;
                // The Navigation touch control only moves. Enlarge and Shrink reach default and
                // leave its size unchanged.
                switch (moveButton.ClassId)
                {
                    case "UP":
                        // Same bounds-to-fraction conversion as for buttons, applied to the touch
                        // control alone, with no partner controls.
                        var startBounds = selectedTouchButton.Bounds;
                        var TargetBound = new Rectangle(startBounds.X, startBounds.Y - changeUnit, startBounds.Width, startBounds.Height);
                        var newbounds = new Rectangle(TargetBound.X / (screenWidth - TargetBound.Width), TargetBound.Y / (screenHeight - TargetBound.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedTouchButton, newbounds);
                        break;
                    case "Down":
                        var startBoundsD = selectedTouchButton.Bounds;
                        var TargetBoundD = new Rectangle(startBoundsD.X, startBoundsD.Y + changeUnit, startBoundsD.Width, startBoundsD.Height);
                        var newboundsD = new Rectangle(TargetBoundD.X / (screenWidth - TargetBoundD.Width), TargetBoundD.Y / (screenHeight - TargetBoundD.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedTouchButton, newboundsD);
                        break;
                    case "Left":
                        var startBoundsL = selectedTouchButton.Bounds;
                        var TargetBoundL = new Rectangle(startBoundsL.X - changeUnit, startBoundsL.Y, startBoundsL.Width, startBoundsL.Height);
                        var newboundsL = new Rectangle(TargetBoundL.X / (screenWidth - TargetBoundL.Width), TargetBoundL.Y / (screenHeight - TargetBoundL.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedTouchButton, newboundsL);
                        break;
                    case "Right":
                        var startBoundsR = selectedTouchButton.Bounds;
                        var TargetBoundR = new Rectangle(startBoundsR.X + changeUnit, startBoundsR.Y, startBoundsR.Width, startBoundsR.Height);
                        var newboundsR = new Rectangle(TargetBoundR.X / (screenWidth - TargetBoundR.Width), TargetBoundR.Y / (screenHeight - TargetBoundR.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedTouchButton, newboundsR);
                        break;
                    default:
                        break;
                }
                // Unlike the button branch, there are no per-case refreshes here, so this is the
                // only image update for the touch control.
                if (noBackground) SetImageOnButton(selectedTouchButton);
            }
            else if (selectedJoystick != null)
            {
                ArrangeInfo.IsVisible = false;
                ArrangeInfo2.IsVisible = false;
                // Joysticks only move as well. Enlarge and Shrink reach default and change neither
                // size nor bounds.
                switch (moveButton.ClassId)
                {
                    case "UP":
                        var startBounds = selectedJoystick.Bounds;
                        // The joystick's own bounds are set first, and MoveJoyCenterButtons(true,
                        // true) runs only afterwards, on each of the four directions.
                        var TargetBound = new Rectangle(startBounds.X, startBounds.Y - changeUnit, startBounds.Width, startBounds.Height);
                        var newbounds = new Rectangle(TargetBound.X / (screenWidth - TargetBound.Width), TargetBound.Y / (screenHeight - TargetBound.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedJoystick, newbounds);
                        MoveJoyCenterButtons(true, true);
                        break;
                    case "Down":
                        var startBoundsD = selectedJoystick.Bounds;
                        var TargetBoundD = new Rectangle(startBoundsD.X, startBoundsD.Y + changeUnit, startBoundsD.Width, startBoundsD.Height);
                        var newboundsD = new Rectangle(TargetBoundD.X / (screenWidth - TargetBoundD.Width), TargetBoundD.Y / (screenHeight - TargetBoundD.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedJoystick, newboundsD);
                        MoveJoyCenterButtons(true, true);
                        break;
                    case "Left":
                        var startBoundsL = selectedJoystick.Bounds;
                        var TargetBoundL = new Rectangle(startBoundsL.X - changeUnit, startBoundsL.Y, startBoundsL.Width, startBoundsL.Height);
                        var newboundsL = new Rectangle(TargetBoundL.X / (screenWidth - TargetBoundL.Width), TargetBoundL.Y / (screenHeight - TargetBoundL.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedJoystick, newboundsL);
                        MoveJoyCenterButtons(true, true);
                        break;
                    case "Right":
                        var startBoundsR = selectedJoystick.Bounds;
                        var TargetBoundR = new Rectangle(startBoundsR.X + changeUnit, startBoundsR.Y, startBoundsR.Width, startBoundsR.Height);
                        var newboundsR = new Rectangle(TargetBoundR.X / (screenWidth - TargetBoundR.Width), TargetBoundR.Y / (screenHeight - TargetBoundR.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
                        AbsoluteLayout.SetLayoutBounds(selectedJoystick, newboundsR);
                        MoveJoyCenterButtons(true, true);
                        break;
                    default:
                        break;
                }
                // A single image refresh covers all four joystick directions and unmatched
                // commands alike.
                if (noBackground) SetImageOnButton(selectedJoystick);
            }
        }
        /// <summary>
        /// Stops loopTimer when the move button is let go. Whatever the timer drives stops
        /// repeating until the timer is enabled again.
        /// </summary>
        private void MoveButtonReleased(object sender, EventArgs e)
        {
            loopTimer.Enabled = false;
        }
        /// <summary>
        /// Selects the tapped button, but only in rearrange mode. The layout is saved first with
        /// SaveCustomCoordinates(false), then every kind of selection is cleared. The clearing must
        /// come before the assignment, because UnselectButton sets selectedButton to null and would
        /// wipe out the new choice.
        /// </summary>
        private void SelectButton(object sender, EventArgs e)
        {
            if (reArrange)
            {
                SaveCustomCoordinates(false);
                UnselectButtons();
                UnselectCanvases();
                UnselectJoysticks();
                UnselectTouchButton();

                // The cast throws if the sender is not a Button. Half opacity and the color field
                // mark the selection until UnselectButton restores the resting look.
                selectedButton = (Button)sender;
                selectedButton.Opacity = 0.5;
                selectedButton.BackgroundColor = color;
            }
        }
        /// <summary>
        /// Same sequence as SelectButton for a pressure canvas raised as the event sender. The cast
        /// throws if the sender is not a PressureControl.
        /// </summary>
        private void CanvasSelected(object sender, EventArgs e)
        {
            if (reArrange)
            {
                SaveCustomCoordinates(false);
                UnselectCanvases();
                UnselectTouchButton();
                UnselectJoysticks();
                UnselectButtons();

                // Assigned only after UnselectCanvases has run, so the new canvas is not cleared
                // again by it.
                selectedCanvas = (PressureControl)sender;
                selectedCanvas.Opacity = 0.5;
                selectedCanvas.BackgroundColor = color;
            }
        }
        /// <summary>
        /// Selects a pressure canvas by number instead of by sender, and is ignored outside
        /// rearrange mode.
        /// </summary>
        private void PressureControlSelected(int v)
        {
            if (reArrange)
            {
                // A value of 1 picks PressureControl; any other value, including 0, picks
                // PressureControl2.
                if (v == 1)
                {
                    SaveCustomCoordinates(false);
                    UnselectCanvases();
                    UnselectTouchButton();
                    UnselectJoysticks();
                    UnselectButtons();

                    // The named control takes the same selected look as a canvas chosen through
                    // CanvasSelected.
                    selectedCanvas = PressureControl;
                    selectedCanvas.Opacity = 0.5;
                    selectedCanvas.BackgroundColor = color;
                }
                else
                {
                    SaveCustomCoordinates(false);
                    UnselectCanvases();
                    UnselectTouchButton();
                    UnselectJoysticks();
                    UnselectButtons();

                    selectedCanvas = PressureControl2;
                    selectedCanvas.Opacity = 0.5;
                    selectedCanvas.BackgroundColor = color;
                }
            }
        }
        /// <summary>
        /// Selects the Navigation control as the touch control in rearrange mode. The button,
        /// joystick and canvas selections are cleared first, and selectedTouchButton is simply
        /// overwritten.
        /// </summary>
        private void TouchButtonSelected()
        {
            if (reArrange)
            {
                SaveCustomCoordinates(false);
                UnselectButtons();
                UnselectJoysticks();
                UnselectCanvases();

                // Navigation is always the control chosen; the method takes no argument to pick
                // another one.
                selectedTouchButton = Navigation;
                selectedTouchButton.Opacity = 0.5;
                selectedTouchButton.BackgroundColor = color;
            }
        }
        /// <summary>
        /// Unlike the other selectors, this one does not check reArrange. It reselects only when no
        /// joystick is selected or when the selected one's ClassId differs from the requested name,
        /// so repeated calls for the same joystick skip the save and the clearing.
        /// </summary>
        private void JoystickSelected(int v)
        {
            // The expected name is JoystickControl for v of 1 or less, and JoystickControl
            // followed by the digits of v for larger values, e.g. JoystickControl2 for 2.
            if (selectedJoystick == null || (selectedJoystick.ClassId != "JoystickControl" + (v > 1 ? v.ToString() : "")))
            {
                SaveCustomCoordinates(false);
                UnselectJoysticks();
                UnselectCanvases();
                UnselectButtons();
                UnselectTouchButton();

                // A value of 1 picks JoystickControl; any other value, such as 0 or 3, picks
                // JoystickControl2.
                if (v == 1)
                {
                    selectedJoystick = JoystickControl;
                    selectedJoystick.Opacity = 0.5;
                    selectedJoystick.BackgroundColor = color;
                }
                else
                {
                    selectedJoystick = JoystickControl2;
                    selectedJoystick.Opacity = 0.5;
                    selectedJoystick.BackgroundColor = color;
                }
            }
        }
        /// <summary>
        /// Restores all thirteen listed buttons, including RT, LT and Touchpad, to their resting
        /// look. selectedButton ends up null whichever button was selected.
        /// </summary>
        private void UnselectButtons()
        {
            UnselectButton(X);
            UnselectButton(Y);
            UnselectButton(A);
            UnselectButton(B);
            UnselectButton(Menu);
            UnselectButton(View);
            UnselectButton(RT);
            UnselectButton(RB);
            UnselectButton(LT);
            UnselectButton(LB);
            UnselectButton(Rec);
            UnselectButton(Talk);
            UnselectButton(Touchpad);
        }
        /// <summary>
        /// Resets one button's color and opacity to highlightedColor and highlightedOpacity. It
        /// clears selectedButton unconditionally, even when a different button is passed in, so a
        /// caller selecting a new button must run this before assigning it.
        /// </summary>
        private void UnselectButton(Button button)
        {
            button.BackgroundColor = highlightedColor;
            button.Opacity = highlightedOpacity;
            selectedButton = null;
        }
    }
}
