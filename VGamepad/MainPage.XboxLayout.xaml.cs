/*
 * Places the page's on-screen Xbox-style controls (triggers, bumpers, face buttons, sticks,
 * pressure controls and their canvases, and the View, Menu and Navigation buttons) in an
 * AbsoluteLayout, using positions written as percent over 100, so 98.0 / 100 is 0.98. SetupXbox
 * computes the screen ratio and picks one hard-coded position set by platform (iOS or not) and by
 * whether the ratio exceeds 2. It then sizes View and Menu according to the noBackground flag.
 * FixBannerAd, only when noBackground is set, later moves the triggers and bumpers toward the top
 * edges and shifts the left stick and face buttons if they sit near the top corners. The ratio
 * field is shared: SetupXbox writes it and FixBannerAd reads it, so SetupXbox has to run first for
 * FixBannerAd to branch on the current screen.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Plugin.DeviceSensors;
using Plugin.StoreReview;
using Plugin.StoreReview.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Repositions controls after SetupXbox has placed them, reading several current bounds and
        /// offsetting from them instead of writing absolute values, so its result depends on what
        /// SetupXbox chose for the platform and ratio.
        /// </summary>
        private void FixBannerAd()
        {
            // All layout changes are queued onto the main thread, so the method can be called from
            // any thread, and the moves happen after it returns rather than during the call.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Without noBackground the queued action does nothing at all.
                if (noBackground)
                {
                    Rectangle newBounds = GetAbsBounds(LT);
                    // Left trigger goes to 1% from the left and 3% down, replacing any
                    // per-platform position from SetupXbox; the left pressure control and canvas
                    // follow to 0.1% and 1% so they stay behind the trigger.
                    AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(1.0 / 100, 3.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.1 / 100, 1.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.1 / 100, 1.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    // A change notification is raised for each moved control's name, and
                    // SetImageOnButton is called on it, after each bounds change; the same pair
                    // repeats for every control moved below.
                    OnPropertyChanged(nameof(LT));
                    SetImageOnButton(LT);
                    // Right trigger mirrors the left at 98% across, with its pressure control and
                    // canvas at 98.9% so they line up with the right edge.
                    AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(98.0 / 100, 3.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(98.9 / 100, 1.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(98.9 / 100, 1.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    OnPropertyChanged(nameof(RT));
                    SetImageOnButton(RT);
                    // The boundary differs from SetupXbox: a ratio of exactly 2 takes this branch
                    // here but the lower-ratio branch there. The two branches differ only on iOS,
                    // where the left bumper sits at 3.8% across instead of 1%.
                    if (ratio >= 2)
                    {
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(Device.RuntimePlatform == Device.iOS ? 3.8 / 100 : 1.0 / 100, Device.RuntimePlatform == Device.iOS ? 29.0 / 100 : 20.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        OnPropertyChanged(nameof(LB));
                        SetImageOnButton(LB);
                    }
                    else
                    {
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(1.0 / 100, Device.RuntimePlatform == Device.iOS ? 29.0 / 100 : 20.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        OnPropertyChanged(nameof(LB));
                        SetImageOnButton(LB);
                    }
                    // Both bumpers drop to 29% down on iOS and 20% elsewhere, below the triggers
                    // placed at 3%.
                    AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(98.0 / 100, Device.RuntimePlatform == Device.iOS ? 29.0 / 100 : 20.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    OnPropertyChanged(nameof(RB));
                    SetImageOnButton(RB);
                    // The left stick is shifted only when its current position is in the top-left
                    // area, both coordinates under 0.30; for example, iOS with ratio above 2 puts
                    // it at (0.025, 0.17), which becomes (0.155, 0.27), while the non-iOS
                    // ratio-above-2 position (0.255, 0.858) fails the Y test and stays put.
                    newBounds = GetAbsBounds(JoystickControl);
                    if (newBounds.Y < 0.30 && newBounds.X < 0.30)
                    {
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(newBounds.X + 0.13, newBounds.Y + 0.10, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        // MoveJoyCenterButtons is called right after the stick moves, as SetupXbox
                        // also does after placing the sticks.
                        MoveJoyCenterButtons(true, true);
                        OnPropertyChanged(nameof(JoystickControl));
                        SetImageOnButton(JoystickControl);
                    }
                    // The face buttons move only when B is near the top-right, Y under 0.30 and X
                    // over 0.95; iOS with ratio above 2 has B at (0.975, 0.27) and qualifies,
                    // while non-iOS with ratio above 2 has B at Y 0.402 and does not.
                    newBounds = GetAbsBounds(B);
                    if (newBounds.Y < 0.30 && newBounds.X > 0.95)
                    {
                        // Each of A, B, X and Y re-reads its own bounds before the move, because
                        // newBounds still holds the previous control; all four get the same offset
                        // (0.09 left, 0.01 down), so the diamond keeps its shape, e.g. B at
                        // (0.975, 0.27) becomes (0.885, 0.28).
                        newBounds = GetAbsBounds(A);
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(newBounds.X - 0.09, newBounds.Y + 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        OnPropertyChanged(nameof(A));
                        SetImageOnButton(A);
                        newBounds = GetAbsBounds(B);
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(newBounds.X - 0.09, newBounds.Y + 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        OnPropertyChanged(nameof(B));
                        SetImageOnButton(B);
                        newBounds = GetAbsBounds(X);
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(newBounds.X - 0.09, newBounds.Y + 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        OnPropertyChanged(nameof(X));
                        SetImageOnButton(X);
                        newBounds = GetAbsBounds(Y);
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(newBounds.X - 0.09, newBounds.Y + 0.01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        OnPropertyChanged(nameof(Y));
                        SetImageOnButton(Y);
                    }
                    // Runs on every noBackground call, whether or not the stick and face buttons
                    // were shifted above.
                    AdjustXYBAButton();
                }
            });
        }
        /// <summary>
        /// Chooses one complete set of positions from two platform groups and two ratio groups,
        /// then sizes the View and Menu buttons; later branches overwrite earlier bounds, so the
        /// order of these blocks decides the final layout.
        /// </summary>
        private void SetupXbox()
        {
            // For example, 2436 by 1125 gives about 2.17 and takes the ratio-above-2 branches,
            // while 1334 by 750 gives about 1.78 and takes the others.
            ratio = screenWidth / screenHeight;
            // A ratio of zero or below skips everything, leaving every control at whatever bounds
            // it already had.
            if (ratio > 0)
            {
                //Change location for iPhone X and more
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Exactly 2 falls into the else branch here.
                    if (ratio > 2)
                    {
                        // Each pressure control and canvas is set a fraction of a percent away
                        // from its trigger (RT at 58.5% versus canvas at 58.7%, for instance), so
                        // those small offsets keep them aligned and should be changed together.
                        AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(59.0 / 100, 1.5 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(33.0 / 100, 1.5 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(58.7 / 100, 0.3 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(33.7 / 100, 0.3 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(2.5 / 100.0, 17.0 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(70.0 / 100.0, 87.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        // Called after both sticks are placed, in every ratio branch of both
                        // platforms.
                        MoveJoyCenterButtons(true, true);
                        // These View and Menu bounds are final only when noBackground is off and,
                        // for Menu, the device is not a tablet; the blocks below overwrite them
                        // otherwise.
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(86.5 / 100.0, 97.8 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(98.7 / 100.0, 97.8 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(97.5 / 100.0, 27.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(86.8 / 100.0, 48.6 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(87.0 / 100.0, 4.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(76.5 / 100.0, 25.8 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(58.5 / 100.0, 27.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(58.5 / 100.0, 1.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(34.0 / 100.0, 1.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(34.0 / 100.0, 27.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(23.9 / 100.0, 90.7 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(59.0 / 100, 1.5 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(33.0 / 100, 1.5 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(59.0 / 100, 0.6 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(33.8 / 100, 0.6 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(1 / 100.0, 17.5 / 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(71.0 / 100.0, 86.7 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(86.3 / 100.0, 97.8 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(98.6 / 100.0, 97.8 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(97.5 / 100.0, 26.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(86.8 / 100.0, 48.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(87.0 / 100.0, 4.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(76.5 / 100.0, 25.8 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(58.5 / 100.0, 27.4 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(58.8 / 100.0, 1.9 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(34.3 / 100.0, 1.9 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(34.0 / 100.0, 27.4 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(23.4 / 100.0, 90.7 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    // With noBackground, View and Menu shrink to 35 units and move to the middle
                    // of the screen at 42.5% and 52.5% across, both at 45% down, replacing the
                    // bottom-right positions set above.
                    if (noBackground)
                    {
                        Menu.WidthRequest = 35;
                        Menu.HeightRequest = 35;
                        View.WidthRequest = 35;
                        View.HeightRequest = 35;
                        Menu.CornerRadius = 16;
                        View.CornerRadius = 16;
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.425, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.515 + 0.01, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        // Corner radius 30 on a 60-unit button is half its size, which gives a
                        // round button.
                        Menu.WidthRequest = 60;
                        Menu.HeightRequest = 60;
                        View.WidthRequest = 60;
                        View.HeightRequest = 60;
                        Menu.CornerRadius = 30;
                        View.CornerRadius = 30;
                        // Only Menu changes on a tablet: it grows to 70 and goes to the
                        // bottom-right corner at 0.999, while View keeps 60 and its bottom-right
                        // position from above.
                        if (IsTablet())
                        {
                            Menu.WidthRequest = 70;
                            Menu.HeightRequest = 70;
                            Menu.CornerRadius = 40;
                            AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.999, 0.999, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        }
                    }
                }
                else
                {
                    // Non-iOS platforms use their own position sets, with the same strict
                    // ratio-above-2 split as on iOS.
                    if (ratio > 2)
                    {
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(97.5 / 100.0, 40.2 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(88.2 / 100.0, 60.06 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(88.4 / 100.0, 17.6 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(78.5 / 100.0, 39.4 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(65.0 / 100.0, 36.3 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        // In this branch RT, PressureControl and canvas share the exact same
                        // position (64.6%, 11.9%), as do LT, PressureControl2 and canvas2 at
                        // 32.1%.
                        AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(64.6 / 100.0, 11.9 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(32.1 / 100.0, 11.9 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(32.2 / 100.0, 36.3 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(90.0 / 100.0, 97.1 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(96.8 / 100.0, 97.1 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(5.1 / 100.0, 38.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(64.6 / 100.0, 11.9 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(32.1 / 100.0, 11.9 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(64.6 / 100.0, 11.9 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(32.1 / 100.0, 11.9 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(25.5 / 100.0, 85.8 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(70.6 / 100.0, 85.8 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }
                    else
                    {
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(86.6 / 100.0, 95.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(98.4 / 100.0, 95.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        // The f suffix makes these literals float, which is then widened to double
                        // for the division; the whole and half values used here are exact in
                        // float, so the result matches the double form.
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(97.9 / 100.0, 27.0f / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(87.0 / 100.0, 48.5f / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(87.0 / 100.0, 5.0f / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(76.0 / 100.0, 26.5f / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(58.0 / 100.0, 27.5f / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(57.9 / 100.0, 3.0f / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(34.0 / 100.0, 3.0f / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(34.0 / 100.0, 27.5f / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        // Navigation is given a size only in this branch, 150 by 150; every other
                        // branch only moves it.
                        Navigation.WidthRequest = 150f;
                        Navigation.HeightRequest = 150f;
                        AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(25.0 / 100.0, 90.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(58.0 / 100.0, 2.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(34.0 / 100.0, 2.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(58.2 / 100.0, 2.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(34.0 / 100.0, 2.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(2.0 / 100.0, 17.0 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(70.0 / 100.0, 87.5 / 100.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }
                    // On non-iOS platforms the pressure controls and canvases are hidden for both
                    // ratios, so the bounds set for them above have no visible effect unless
                    // something later shows them.
                    PressureControl.IsVisible = false;
                    PressureControl2.IsVisible = false;
                    canvas.IsVisible = false;
                    canvas2.IsVisible = false;
                    // The noBackground placement matches iOS, but the corner radius here is 20
                    // instead of 16 for the same 35-unit size.
                    if (noBackground)
                    {
                        Menu.WidthRequest = 35;
                        Menu.HeightRequest = 35;
                        View.WidthRequest = 35;
                        View.HeightRequest = 35;
                        Menu.CornerRadius = 20;
                        View.CornerRadius = 20;
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.425, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.515 + 0.01, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        // Without noBackground the buttons are 45 units with radius 25, smaller
                        // than the 60-unit iOS size, and no tablet case applies here.
                        Menu.WidthRequest = 45;
                        Menu.HeightRequest = 45;
                        View.WidthRequest = 45;
                        View.HeightRequest = 45;
                        Menu.CornerRadius = 25;
                        View.CornerRadius = 25;
                    }
                }
            }
        }
        /// <summary>
        /// True only when Xamarin.Essentials reports the Tablet idiom; phones and every other idiom
        /// give false.
        /// </summary>
        private bool IsTablet()
        {
            return DeviceInfo.Idiom == DeviceIdiom.Tablet;
        }
    }
}
