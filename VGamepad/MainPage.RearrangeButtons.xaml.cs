/*
 * Runs the page's rearrange mode and its theme switching. HideShowRearrangeButtons shows or hides
 * the arrow, save and size controls, highlights the movable controls through SetBackgroundColor,
 * and on leaving the mode turns motion input back on according to joyOnMotion or
 * turnNaviMotionBackOn. MoveButton checks that something is selected, records which arrow was
 * pressed in moveButton and enables loopTimer. Each tick of that timer runs HandleMove on the UI
 * thread. The ChangeTo handlers swap the controller background and store the theme name under
 * "ControllerTheme" in the application properties.
 */
using System;
using System.Collections.Generic;

using Acr.UserDialogs;

using Plugin.DeviceSensors;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace VGamepad {
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Passing true enters rearrange mode: the editing controls appear and the movable controls
        /// are highlighted. Passing false hides the editing controls, shows SettingButton again and
        /// turns motion input back on.
        /// </summary>
        void HideShowRearrangeButtons(bool visible)
        {
            UP.IsVisible = visible;
            Down.IsVisible = visible;
            Left.IsVisible = visible;
            Right.IsVisible = visible;

            ArrangeInfo.IsVisible = visible;
            ArrangeInfo2.IsVisible = visible;

            Save.IsVisible = visible;

            Enlarge.IsVisible = visible;
            Shrink.IsVisible = visible;

            SetBackgroundColor(visible);

            SettingButton.IsVisible = !visible;
            // Guide is shown or hidden only when ps is set. Otherwise its visibility is left
            // unchanged.
            if (ps) Guide.IsVisible = !visible;

            if (!visible)
            {
                // joyOnMotion holds "1" or "2" to say which joystick's motion to turn back on. It
                // is cleared afterwards so a later exit does not turn it on again. The return
                // means navigation motion is not turned back on during the same call, and
                // turnNaviMotionBackOn stays set.
                if (!string.IsNullOrEmpty(this.joyOnMotion))
                {
                    if (this.joyOnMotion == "1")
                    {
                        TurnOnJoy1Motion();
                    }
                    else if (this.joyOnMotion == "2")
                    {
                        TurnOnJoy2Motion();
                    }
                    this.joyOnMotion = "";
                    return;
                }

                if (this.turnNaviMotionBackOn)
                {
                    TurnOnNaviMotion();
                    // The flag is reset so that the next time the mode is left, navigation motion
                    // is not turned on a second time.
                    this.turnNaviMotionBackOn = false;
                }

            }
        }

        /// <summary>
        /// Passing true gives every movable control highlightedColor and highlightedOpacity so the
        /// user can see what can be moved. Passing false makes the backgrounds transparent and sets
        /// most opacities back to 1.
        /// </summary>
        private void SetBackgroundColor(bool visible)
        {
            if (visible)
            {
                LB.BackgroundColor = highlightedColor;
                LB.Opacity = highlightedOpacity;
                LT.BackgroundColor = highlightedColor;
                LT.Opacity = highlightedOpacity;
                RT.BackgroundColor = highlightedColor;
                RT.Opacity = highlightedOpacity;
                RB.BackgroundColor = highlightedColor;
                RB.Opacity = highlightedOpacity;

                X.BackgroundColor = highlightedColor;
                X.Opacity = highlightedOpacity;
                Y.BackgroundColor = highlightedColor;
                Y.Opacity = highlightedOpacity;
                A.BackgroundColor = highlightedColor;
                A.Opacity = highlightedOpacity;
                B.BackgroundColor = highlightedColor;
                B.Opacity = highlightedOpacity;


                Menu.BackgroundColor = highlightedColor;
                Menu.Opacity = highlightedOpacity;
                View.BackgroundColor = highlightedColor;
                View.Opacity = highlightedOpacity;

                JoystickControl.BackgroundColor = highlightedColor;
                JoystickControl.Opacity = highlightedOpacity;
                JoystickControl2.BackgroundColor = highlightedColor;
                JoystickControl2.Opacity = highlightedOpacity;

                PressureControl.BackgroundColor = highlightedColor;
                PressureControl.Opacity = highlightedOpacity;
                PressureControl2.BackgroundColor = highlightedColor;
                PressureControl2.Opacity = highlightedOpacity;
                Navigation.BackgroundColor = highlightedColor;
                Navigation.Opacity = highlightedOpacity;

                Rec.BackgroundColor = highlightedColor;
                Rec.Opacity = highlightedOpacity;

                Touchpad.BackgroundColor = highlightedColor;
                Touchpad.Opacity = highlightedOpacity;

                Talk.BackgroundColor = highlightedColor;
                Talk.Opacity = highlightedOpacity;
            }
            else
            {
                LB.BackgroundColor = Color.Transparent;
                LB.Opacity = 1;
                LT.BackgroundColor = Color.Transparent;
                LT.Opacity = 1;
                RT.BackgroundColor = Color.Transparent;
                RT.Opacity = 1;
                RB.BackgroundColor = Color.Transparent;
                RB.Opacity = 1;

                X.BackgroundColor = Color.Transparent;
                X.Opacity = 1;
                Y.BackgroundColor = Color.Transparent;
                Y.Opacity = 1;
                A.BackgroundColor = Color.Transparent;
                A.Opacity = 1;
                B.BackgroundColor = Color.Transparent;
                B.Opacity = 1;

                Menu.BackgroundColor = Color.Transparent;
                Menu.Opacity = 1;
                View.BackgroundColor = Color.Transparent;
                View.Opacity = 1;

                JoystickControl.BackgroundColor = Color.Transparent;
                JoystickControl.Opacity = 1;
                JoystickControl2.BackgroundColor = Color.Transparent;
                JoystickControl2.Opacity = 1;

                PressureControl.BackgroundColor = Color.Transparent;
                PressureControl.Opacity = 1;
                PressureControl2.BackgroundColor = Color.Transparent;
                PressureControl2.Opacity = 1;
                Navigation.BackgroundColor = Color.Transparent;
                Navigation.Opacity = 1;

                // Rec and Talk return to 0.3 and 0.4 instead of 1, so they stay dimmed when
                // rearrange mode is off.
                Rec.Opacity = 0.3;
                Rec.BackgroundColor = Color.Transparent;

                Touchpad.BackgroundColor = Color.Transparent;
                Touchpad.Opacity = 1;

                Talk.Opacity = 0.4;
                Talk.BackgroundColor = Color.Transparent;
            }
        }

        private async void ChangeToPSGold(object sender, EventArgs e)
        {
            ForceShowAds();
            ChangeBackground("PSGold.png");
            controllerTheme = "PSGold.png";
            // The old entry is removed before Add because Add on a key that already exists throws
            // in a dictionary. SavePropertiesAsync then writes the value to storage so the theme
            // is restored at the next launch.
            Xamarin.Forms.Application.Current.Properties.Remove("ControllerTheme");
            Xamarin.Forms.Application.Current.Properties.Add("ControllerTheme", controllerTheme.ToString());
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        private async void ChangeToPSNone(object sender, EventArgs e)
        {

            ForceShowAds();
            // The name passed to ChangeBackground and the name stored in controllerTheme are
            // different strings. The stored value is what ends up in the properties.
            ChangeBackground("psnone");
            controllerTheme = "PSnone.png";
            Xamarin.Forms.Application.Current.Properties.Remove("ControllerTheme");
            Xamarin.Forms.Application.Current.Properties.Add("ControllerTheme", controllerTheme.ToString());
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        private async void ChangeToXboxNone(object sender, EventArgs e)
        {
            ForceShowAds();
            ChangeBackground("xboxnone");
            controllerTheme = "XBOXnone.png";
            Xamarin.Forms.Application.Current.Properties.Remove("ControllerTheme");
            Xamarin.Forms.Application.Current.Properties.Add("ControllerTheme", controllerTheme.ToString());
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// This overload does the same switch as the handler above but without calling
        /// ForceShowAds, so it can be called from code and not only from an event.
        /// </summary>
        private async void ChangeToXboxNone()
        {
            ChangeBackground("xboxnone");
            controllerTheme = "XBOXnone.png";
            Xamarin.Forms.Application.Current.Properties.Remove("ControllerTheme");
            Xamarin.Forms.Application.Current.Properties.Add("ControllerTheme", controllerTheme.ToString());
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so HandleMove is queued
        /// onto the main thread, where UI elements can be changed.
        /// </summary>
        private void LoopTimerEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                HandleMove();
            });
        }

        /// <summary>
        /// This handler is for the direction buttons. It does nothing useful until a button,
        /// canvas, joystick or touch button has been selected.
        /// </summary>
        private async void MoveButton(object sender, EventArgs e)
        {

            if (selectedButton == null && selectedCanvas == null && selectedJoystick == null && selectedTouchButton == null)
            {
                // If none of the four selections is set there is nothing to move, so the user is
                // warned and the timer is not started.
                await ShowAlertAsync("Select a button to move", "Warning");
                return;
            }

            // The cast throws InvalidCastException if sender is not a Button, so this handler must
            // only be wired to Button events.
            moveButton = (Button)sender;

            // Once the timer is enabled, every tick calls HandleMove through LoopTimerEvent.
            loopTimer.Enabled = true;

        }
    }
}
