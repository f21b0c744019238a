/*
 * Handles the settings side of the gamepad page: saving and resetting the layout of rearranged
 * controls, the haptic and motion switches, joystick skin choice, ad display timing, and tilt
 * navigation from the accelerometer. Layout and preferences are stored in
 * Application.Current.Properties under keys of the form controllerTheme + "_" + control name, so
 * each theme keeps its own layout. Tilt readings pass through NaviAndroid or NaviIOS, which turn
 * pitch and roll into a direction, store it on Navigation.TouchButtonTrigger and send it through
 * StartCommunicating only when it changes. Ad calls share the showAds, lastShowedAd and
 * lastHandledAd fields, which gate how often ShowInterstitialAdsButton actually displays anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Plugin.DeviceSensors;
using Plugin.DeviceSensors.Shared;
using VGamepad.CustomControls;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Timers;
using System.Numerics;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net.WebSockets;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        private void UnselectTouchButton()
        {
            // Restores the navigation pad to its unselected look and clears selectedTouchButton,
            // so SaveCustomCoordinates no longer finds it as the selected control.
            Navigation.Opacity = highlightedOpacity;
            Navigation.BackgroundColor = highlightedColor;
            selectedTouchButton = null;
        }

        /// <summary>
        /// Resets both pressure canvases and clears selectedCanvas, taking canvases out of the
        /// SaveCustomCoordinates selection chain.
        /// </summary>
        private void UnselectCanvases()
        {
            UnselectCanvas(PressureControl);
            UnselectCanvas(PressureControl2);

            selectedCanvas = null;
        }

        /// <summary>
        /// Sets one pressure control back to the shared highlightedOpacity and highlightedColor
        /// values used by every unselect helper.
        /// </summary>
        private void UnselectCanvas(PressureControl canvas)
        {
            canvas.Opacity = highlightedOpacity;
            canvas.BackgroundColor = highlightedColor;
        }

        /// <summary>
        /// Resets both joysticks and clears selectedJoystick, the same pattern as UnselectCanvases.
        /// </summary>
        private void UnselectJoysticks()
        {
            UnselectJoystick(JoystickControl);
            UnselectJoystick(JoystickControl2);

            selectedJoystick = null;
        }

        private void UnselectJoystick(JoystickControl joystickControl)
        {
            joystickControl.Opacity = highlightedOpacity;
            joystickControl.BackgroundColor = highlightedColor;
        }

        /// <summary>
        /// Save button handler: persists the current selection and then leaves rearrange mode,
        /// because saveExit is true.
        /// </summary>
        private void SaveCoordinates(object sender, EventArgs e)
        {
            SaveCustomCoordinates(true);
        }

        /// <summary>
        /// Only the first non-null selection is saved, checked in the order button, canvas,
        /// joystick, touch button. With saveExit false it only writes storage; with true it also
        /// leaves rearrange mode after the save has been awaited. Being async void, callers cannot
        /// await it or catch its exceptions.
        /// </summary>
        private async void SaveCustomCoordinates(bool saveExit = false)
        {
            if (selectedButton != null)
            {
                // Stored as "width,height,x,y,cornerRadius" with invariant culture, so decimals
                // always use a dot and never collide with the comma separator; for example a 60x60
                // button at 100.5,40 with radius 30 is stored as "60,60,100.5,40,30".
                string valueToSave = FormattableString.Invariant($"{selectedButton.Width},{selectedButton.Height},{selectedButton.Bounds.X},{selectedButton.Bounds.Y},{selectedButton.CornerRadius}");
                // Remove before Add because Add on the properties dictionary throws when the key
                // already exists; Remove on a missing key just does nothing.
                Application.Current.Properties.Remove(controllerTheme + "_" + selectedButton.Text);
                Application.Current.Properties.Add(controllerTheme + "_" + selectedButton.Text, valueToSave);

                // The four face buttons get an extra layout pass through AdjustXYBAButton after
                // the selected one is stored.
                if (selectedButton.Text == "A" || selectedButton.Text == "B" || selectedButton.Text == "X" || selectedButton.Text == "Y")
                {
                    AdjustXYBAButton();
                }

                await Application.Current.SavePropertiesAsync();
            }
            else if (selectedCanvas != null)
            {
                // Canvas entries leave out corner radius, so they hold four values instead of
                // five.
                string valueToSave = FormattableString.Invariant($"{selectedCanvas.Width},{selectedCanvas.Height},{selectedCanvas.Bounds.X},{selectedCanvas.Bounds.Y}");
                Application.Current.Properties.Remove(controllerTheme + "_" + selectedCanvas.ClassId);
                Application.Current.Properties.Add(controllerTheme + "_" + selectedCanvas.ClassId, valueToSave);

                // A ClassId containing "2" marks the second pressure control; its LT trigger
                // button and canvas2 are saved with it, while any other canvas saves RT and
                // canvas. That way the paired trigger and drawing surface keep matching positions.
                if (selectedCanvas.ClassId.Contains("2"))
                {
                    string valueToSaveLT = FormattableString.Invariant($"{LT.Width},{LT.Height},{LT.Bounds.X},{LT.Bounds.Y},{LT.CornerRadius}");
                    Application.Current.Properties.Remove(controllerTheme + "_" + LT.Text);
                    Application.Current.Properties.Add(controllerTheme + "_" + LT.Text, valueToSaveLT);

                    string valueToSavePressure2 = FormattableString.Invariant($"{canvas2.Width},{canvas2.Height},{canvas2.Bounds.X},{canvas2.Bounds.Y}");
                    Application.Current.Properties.Remove(controllerTheme + "_" + canvas2.ClassId);
                    Application.Current.Properties.Add(controllerTheme + "_" + canvas2.ClassId, valueToSavePressure2);
                }
                else
                {
                    string valueToSaveRT = FormattableString.Invariant($"{RT.Width},{RT.Height},{RT.Bounds.X},{RT.Bounds.Y},{RT.CornerRadius}");
                    Application.Current.Properties.Remove(controllerTheme + "_" + RT.Text);
                    Application.Current.Properties.Add(controllerTheme + "_" + RT.Text, valueToSaveRT);

                    string valueToSavePressure1 = FormattableString.Invariant($"{canvas.Width},{canvas.Height},{canvas.Bounds.X},{canvas.Bounds.Y}");
                    Application.Current.Properties.Remove(controllerTheme + "_" + canvas.ClassId);
                    Application.Current.Properties.Add(controllerTheme + "_" + canvas.ClassId, valueToSavePressure1);
                }

                // All changes in this branch are flushed with one SavePropertiesAsync call after
                // the dictionary has been updated.
                await Application.Current.SavePropertiesAsync();
            }
            else if (selectedJoystick != null)
            {
                // Joysticks and the touch button below use the same four-value format as canvases,
                // keyed by ClassId instead of Text.
                string valueToSave = FormattableString.Invariant($"{selectedJoystick.Width},{selectedJoystick.Height},{selectedJoystick.Bounds.X},{selectedJoystick.Bounds.Y}");
                Application.Current.Properties.Remove(controllerTheme + "_" + selectedJoystick.ClassId);
                Application.Current.Properties.Add(controllerTheme + "_" + selectedJoystick.ClassId, valueToSave);

                await Application.Current.SavePropertiesAsync();
            }
            else if (selectedTouchButton != null)
            {
                string valueToSave = FormattableString.Invariant($"{selectedTouchButton.Width},{selectedTouchButton.Height},{selectedTouchButton.Bounds.X},{selectedTouchButton.Bounds.Y}");
                Application.Current.Properties.Remove(controllerTheme + "_" + selectedTouchButton.ClassId);
                Application.Current.Properties.Add(controllerTheme + "_" + selectedTouchButton.ClassId, valueToSave);

                await Application.Current.SavePropertiesAsync();
            }

            // Leaving rearrange mode: hides the rearrange controls, turns the switch off, clears
            // every selection type and resets the background, so nothing stays highlighted or
            // selected after saving.
            if (saveExit)
            {
                reArrange = false;
                HideShowRearrangeButtons(reArrange);
                RearrangeSwitch.IsToggled = false;
                UnselectButtons();
                UnselectCanvases();
                UnselectJoysticks();
                UnselectTouchButton();
                SetBackgroundColor(false);
            }
        }

        /// <summary>
        /// Deletes the stored layout entry of every button, stick, canvas and pad for the current
        /// theme only; other themes keep their saved layouts.
        /// </summary>
        private async void ResetButtons(object sender, EventArgs e)
        {
            Application.Current.Properties.Remove(controllerTheme + "_" + A.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + B.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + Y.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + X.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + LB.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + RB.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + LT.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + RT.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + View.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + Menu.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + Rec.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + JoystickControl.ClassId);
            Application.Current.Properties.Remove(controllerTheme + "_" + JoystickControl2.ClassId);
            Application.Current.Properties.Remove(controllerTheme + "_" + PressureControl.ClassId);
            Application.Current.Properties.Remove(controllerTheme + "_" + PressureControl2.ClassId);
            Application.Current.Properties.Remove(controllerTheme + "_" + canvas.ClassId);
            Application.Current.Properties.Remove(controllerTheme + "_" + canvas2.ClassId);
            Application.Current.Properties.Remove(controllerTheme + "_" + Navigation.ClassId);
            Application.Current.Properties.Remove(controllerTheme + "_" + Touchpad.Text);
            Application.Current.Properties.Remove(controllerTheme + "_" + Talk.Text);

            // Rec and Talk are placed directly with auto size, because the alert below says sizes
            // reset only after a restart and these two are positioned here instead.
            AbsoluteLayout.SetLayoutBounds(Rec, new Rectangle(0.091, 0.992, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(Talk, new Rectangle(0.035, 0.992, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // The removals are saved before FixLayout runs, so the layout rebuild no longer finds
            // the deleted entries in storage.
            await Application.Current.SavePropertiesAsync();
            FixLayout(true);

            // Reapplies the theme-specific setup for the active theme so buttons get their default
            // look back after the layout reset.
            if (ps)
            {
                SetupPS();
            }
            else
            {
                SetupXbox();
            }

            await ShowAlertAsync("Buttons moved back to default locations for current theme, sizes will reset once you restart the app", "Info");
        }

        /// <summary>
        /// Mirrors the switch into hasHaptic and persists it under "HasHaptic" as a bool, using the
        /// same remove-then-add pattern as the layout keys.
        /// </summary>
        private async void OnHapticToggledEvent(object sender, ToggledEventArgs e)
        {
            if (HapticSwitch.IsToggled)
            {
                hasHaptic = true;
                Application.Current.Properties.Remove("HasHaptic");
                Application.Current.Properties.Add("HasHaptic", true);
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                hasHaptic = false;
                Application.Current.Properties.Remove("HasHaptic");
                Application.Current.Properties.Add("HasHaptic", false);
                await Application.Current.SavePropertiesAsync();
            }
        }

        private void Help_Clicked(object sender, EventArgs e)
        {
            // Opens the help page via Xamarin.Essentials Launcher; the returned task is not
            // awaited, so the handler returns at once.
            Launcher.OpenAsync(new Uri("https://gamepad-help.example/"));
        }

        /// <summary>
        /// Shows an ad only when not rearranging, no game is in progress, showAds is set, and
        /// either no ad has been shown yet or more than adIntervalTime seconds have passed. For
        /// example, with adIntervalTime of 60 and the last ad 45 seconds ago, the call does
        /// nothing.
        /// </summary>
        private async void ShowInterstitialAdsButton(bool interstitial = false, Button button = null)
        {
            try
            {
                if (!reArrange && !gameInProgress && showAds)
                {
                    if (!lastShowedAd.HasValue || (lastShowedAd.HasValue && DateTime.Now.Subtract(lastShowedAd.Value).TotalSeconds > adIntervalTime))
                    {

                        // Interstitial requests clear showAds before displaying, so a second call
                        // made while this one awaits the display fails the showAds check.
                        if (interstitial)
                        {
                            adType = "interstitial";
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                interstitialAdId = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
                            }
                            else
                            {
                                interstitialAdId = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
                            }
                            showAds = false;
                        }
                        else
                        {
                            // Non-interstitial calls request the reward ad type from the same
                            // display service, with a per-platform unit id.
                            adType = "reward";
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                interstitialAdId = "YOUR_IOS_REWARD_AD_UNIT_ID";
                            }
                            else
                            {
                                interstitialAdId = "YOUR_ANDROID_REWARD_AD_UNIT_ID";
                            }
                        }

                        // The ad is shown through the platform service resolved with
                        // DependencyService; if resolution or display throws, the catch below
                        // re-arms the gate.
                        await DependencyService.Get<IAdmobInterstitialAds>().Display(interstitialAdId, adType);

                        // After a shown ad the interval timer restarts and showAds is cleared, so
                        // ShowAds or ForceShowAds must set it again before another ad appears.
                        lastShowedAd = DateTime.Now;
                        showAds = false;
                        persisting = false;
                        // Stops the repeating loopTimer and clears persisting, so no held input
                        // keeps firing after the ad.
                        if(loopTimer != null && loopTimer.Enabled)
                        {
                            loopTimer.Enabled = false;
                        }

                        // A button passed in is reported as released and unhighlighted, so the
                        // host never sees it stuck in the pressed state because of the ad.
                        if (button != null)
                        {
                            StartCommunicating("released:" + button.Text);
                            UnHighlightButton(button);
                        }
                    }
                }
            }
            catch
            {
                // On any failure the gate is reset, so the next call can try again at once instead
                // of waiting out the interval.
                lastShowedAd = null;
                showAds = true;
            }
        }

        /// <summary>
        /// Debounced to one run per 30 seconds using lastHandledAd. It then queues a reward-type
        /// ShowInterstitialAdsButton on the main thread, releasing pressedButton or, when that is
        /// null, the Y button. Exceptions are swallowed.
        /// </summary>
        public void HandleFinishedAd()
        {
            try
            {
                if (!lastHandledAd.HasValue || (lastHandledAd.HasValue && DateTime.Now.Subtract(lastHandledAd.Value).TotalSeconds > 30))
                {
                    lastHandledAd = DateTime.Now;
                    Device.BeginInvokeOnMainThread(() => ShowInterstitialAdsButton(false, pressedButton ?? Y));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-arms the ad gate: clearing lastShowedAd makes the next ShowInterstitialAdsButton skip
        /// the interval check, and persisting is cleared.
        /// </summary>
        public void ShowAds()
        {
            try
            {
                lastShowedAd = null;
                showAds = true;
                persisting = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The sender must be an Image whose ClassId is the stick name; a different sender makes
        /// the cast throw, and the catch only re-enables showAds.
        /// </summary>
        private void BuyStick(object sender, EventArgs e)
        {
            try
            {
                Image img = (Image)sender;
                // Queues an interstitial first; because it is posted to the main thread, it runs
                // after this handler has applied and saved the stick.
                ForceShowAds();
                // Both joysticks always share one skin, and the choice is persisted per theme
                // through SaveStick.
                this.JoystickControl.StickName = img.ClassId;
                this.JoystickControl2.StickName = img.ClassId;
                this.StickGallery.CloseView();
                this.MyLayout.CloseView();
                SaveStick(img.ClassId);
            }
            catch
            {
                showAds = true;
            }
        }

        /// <summary>
        /// Clears the interval and enables showAds so the queued interstitial passes the time gate;
        /// it still shows nothing while rearranging or during a game.
        /// </summary>
        private void ForceShowAds()
        {
            lastShowedAd = null;
            showAds = true;
            Device.BeginInvokeOnMainThread(() => ShowInterstitialAdsButton(true));
        }

        private void TryStick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stores the skin under controllerTheme + "_Stick", so each theme remembers its own stick;
        /// async void, so the write is not awaited by callers.
        /// </summary>
        public async void SaveStick(string stickName)
        {
            Application.Current.Properties.Remove(controllerTheme + "_" + "Stick");
            Application.Current.Properties.Add(controllerTheme + "_" + "Stick", stickName);
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Applies the stored skin for the current theme to both joysticks, reading it with
        /// ToString.
        /// </summary>
        public void ReadApplyStick()
        {
            object stick = null;
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + "Stick", out stick);
            if (stick != null)
            {
                string stickApply = stick.ToString();
                JoystickControl.StickName = stickApply;
                JoystickControl2.StickName = stickApply;
            }
            else
            {
                // With nothing stored, both joysticks fall back to "stick2"; the assignment only
                // happens when the first joystick does not already have that name.
                if (string.IsNullOrEmpty(JoystickControl.StickName) || (JoystickControl.StickName != "stick2"))
                {
                    JoystickControl.StickName = "stick2";
                    this.JoystickControl2.StickName = "stick2";
                }
            }
        }

        internal void ShowMyLayout()
        {
            // Visibility changes are posted to the main thread so these methods can be called from
            // any thread; OnPropertyChanged then notifies bindings on MyLayout.
            Device.BeginInvokeOnMainThread(() =>
            {
                MyLayout.IsVisible = true;
                OnPropertyChanged(nameof(MyLayout));
            });
        }

        internal void HideMyLayout()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MyLayout.IsVisible = false;
                OnPropertyChanged(nameof(MyLayout));
            });
        }

        internal void ShowStickLayout()
        {
            // Same main-thread pattern as ShowMyLayout, applied to StickLayout.
            Device.BeginInvokeOnMainThread(() =>
            {
                StickLayout.IsVisible = true;
                OnPropertyChanged(nameof(StickLayout));
            });
        }

        internal void HideStickLayout()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                StickLayout.IsVisible = false;
                OnPropertyChanged(nameof(StickLayout));
            });
        }

        /// <summary>
        /// Attaches a tilt handler only when CrossDeviceSensors reports an accelerometer. Android
        /// uses the Xamarin.Essentials Accelerometer at Game speed with NaviAndroid, every other
        /// platform uses the plugin with NaviIOS. TurnOffNaviMotion is the method that removes the
        /// handler again.
        /// </summary>
        internal void EnableNaviAssist()
        {
            if (CrossDeviceSensors.Current.Accelerometer.IsSupported)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    Accelerometer.ReadingChanged += NaviAndroid;
                    Accelerometer.Start(SensorSpeed.Game);
                }
                else
                {
                    CrossDeviceSensors.Current.Accelerometer.OnReadingChanged += NaviIOS;
                    CrossDeviceSensors.Current.Accelerometer.StartReading(-1);
                }
            }
        }

        /// <summary>
        /// Readings are ignored while a joystick motion is active or the layout is being
        /// rearranged. Branches are tested in order and the first match wins; when none matches,
        /// for example when tilt reaches maxAngle, no message is sent and the previous direction
        /// stays.
        /// </summary>
        private void NaviIOS(object sender, DeviceSensorReadingEventArgs<VectorReading> e)
        {
            if(currentJoyMotion == null && !reArrange)
            {
                try
                {
                    // Pitch is the angle of Y against Z scaled by angle/π; it is then moved by
                    // half a turn in the same units, so a raw 170 becomes -10 and a raw -170
                    // becomes 10, which puts the resting position near zero.
                    pitch = Convert.ToInt32(Math.Atan2(e.Reading.Y, e.Reading.Z) * angle / Math.PI);
                    if (pitch > 0)
                    {
                        pitch -= 180;
                    }
                    else
                    {
                        pitch += 180;
                    }
                    
                    // Roll comes from -X against the length of the Y,Z vector, so it measures
                    // sideways tilt independently of pitch.
                    roll = Convert.ToInt32(Math.Atan2(-e.Reading.X, Math.Sqrt(e.Reading.Y * e.Reading.Y + e.Reading.Z * e.Reading.Z)) * angle / Math.PI);

                    // The flatter the device (roll far from 90), the larger the extra push added
                    // to pitch; for example roll 30 with sensitivity 3 adds 20, so pitch -12
                    // becomes -32 and pitch 5 becomes 25. Pitch 0 is treated as positive.
                    xZdifference = Math.Abs((90 - Math.Abs(roll)) / sensitivity);

                    if (pitch < 0)
                    {
                        pitch -= xZdifference;
                    }
                    else
                    {
                        pitch += xZdifference;
                    }

                    // Neutral zone: pitch inside the dead zone and roll between minZTilt and
                    // maxZTilt. This records lastInteracted on every reading, but sends
                    // "released:all" only once per return to neutral.
                    if (pitch < pitchDeadZone && pitch > -pitchDeadZone && roll < maxZTilt && roll > minZTilt)
                    {
                        lastInteracted = DateTime.Now;
                        // Navigation.TouchButtonTrigger holds the last sent state, so every branch
                        // sends a message only when the direction changes, not on every sensor
                        // reading.
                        if (Navigation.TouchButtonTrigger != "all")
                        {
                            Navigation.TouchButtonTrigger = "all";
                            StartCommunicating("released:all");
                        }
                    }
                    else if (!xAxisOnly && (pitch < pitchDeadZone && pitch > -pitchDeadZone && roll > maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + up)
                        {
                            Navigation.TouchButtonTrigger = "N" + up;
                            StartCommunicating("pressed:N" + up);
                        }
                    }
                    else if (!xAxisOnly && (pitch < pitchDeadZone && pitch > -pitchDeadZone && roll < minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + down)
                        {
                            Navigation.TouchButtonTrigger = "N" + down;
                            StartCommunicating("pressed:N" + down);
                        }
                    }
                    else if (pitch < -tilt && roll < maxZTilt && roll > minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                    {
                        if (Navigation.TouchButtonTrigger != "NL")
                        {
                            Navigation.TouchButtonTrigger = "NL";
                            StartCommunicating("pressed:NL");
                        }
                    }
                    else if (pitch > tilt && roll < maxZTilt && roll > minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                    {
                        if (Navigation.TouchButtonTrigger != "NR")
                        {
                            Navigation.TouchButtonTrigger = "NR";
                            StartCommunicating("pressed:NR");
                        }
                    }
                    else if (!xAxisOnly && (pitch > tilt && roll > maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + up + "R")
                        {
                            Navigation.TouchButtonTrigger = "N" + up + "R";
                            StartCommunicating("pressed:N" + up + "R");
                        }
                    }
                    else if (!xAxisOnly && (pitch > tilt && roll < minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + down + "R")
                        {
                            Navigation.TouchButtonTrigger = "N" + down + "R";
                            StartCommunicating("pressed:N" + down + "R");
                        }
                    }
                    else if (!xAxisOnly && (pitch < -tilt && roll > maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + up + "L")
                        {
                            Navigation.TouchButtonTrigger = "N" + up + "L";
                            StartCommunicating("pressed:N" + up + "L");
                        }
                    }
                    else if (!xAxisOnly && (pitch < -tilt && roll < minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle && Navigation.TouchButtonTrigger != "N" + down + "L"))
                    {
                        Navigation.TouchButtonTrigger = "N" + down + "L";
                        StartCommunicating("pressed:N" + down + "L");
                    }
                }
                catch { }
            } 
        }

        /// <summary>
        /// Same classification as NaviIOS, without the half-turn pitch shift, and with the roll
        /// band mirrored: neutral is between -maxZTilt and -minZTilt, up is below -maxZTilt and
        /// down is above -minZTilt.
        /// </summary>
        private void NaviAndroid(object sender, AccelerometerChangedEventArgs e)
        {
            if (currentJoyMotion == null && !reArrange)
            {
                try
                {
                    // Pitch here is used straight from atan2 scaled by angle/π; the xZdifference
                    // push below is the same as on iOS.
                    pitch = Convert.ToInt32(Math.Atan2(e.Reading.Acceleration.Y, e.Reading.Acceleration.Z) * angle / Math.PI);
                    roll = Convert.ToInt32(Math.Atan2(-e.Reading.Acceleration.X, Math.Sqrt(e.Reading.Acceleration.Y * e.Reading.Acceleration.Y + e.Reading.Acceleration.Z * e.Reading.Acceleration.Z)) * angle / Math.PI);

                    xZdifference = Math.Abs((90 - Math.Abs(roll)) / sensitivity);

                    if (pitch < 0)
                    {
                        pitch -= xZdifference;
                    }
                    else
                    {
                        pitch += xZdifference;
                    }

                    // Neutral zone in Android roll terms; as on iOS it refreshes lastInteracted on
                    // every matching reading and sends "released:all" once.
                    if (pitch < pitchDeadZone && pitch > -pitchDeadZone && roll < -minZTilt && roll > -maxZTilt)
                    {
                        lastInteracted = DateTime.Now;
                        if (Navigation.TouchButtonTrigger != "all")
                        {
                            Navigation.TouchButtonTrigger = "all";
                            StartCommunicating("released:all");
                        }
                    }
                    else if (!xAxisOnly && (pitch < pitchDeadZone && pitch > -pitchDeadZone && roll < -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + up)
                        {
                            Navigation.TouchButtonTrigger = "N" + up;
                            StartCommunicating("pressed:N" + up);
                        }
                    }
                    else if (!xAxisOnly && (pitch < pitchDeadZone && pitch > -pitchDeadZone && roll > -minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + down)
                        {
                            Navigation.TouchButtonTrigger = "N" + down;
                            StartCommunicating("pressed:N" + down);
                        }
                    }
                    else if (pitch < -tilt && roll < -minZTilt && roll > -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                    {
                        if (Navigation.TouchButtonTrigger != "NL")
                        {
                            Navigation.TouchButtonTrigger = "NL";
                            StartCommunicating("pressed:NL");
                        }
                    }
                    else if (pitch > tilt && roll < -minZTilt && roll > -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle)
                    {
                        if (Navigation.TouchButtonTrigger != "NR")
                        {
                            Navigation.TouchButtonTrigger = "NR";
                            StartCommunicating("pressed:NR");
                        }
                    }
                    else if (!xAxisOnly && (pitch > tilt && roll < -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + up + "R")
                        {
                            Navigation.TouchButtonTrigger = "N" + up + "R";
                            StartCommunicating("pressed:N" + up + "R");
                        }
                    }else if (!xAxisOnly && (pitch > tilt && roll > -minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + down + "R")
                        {
                            Navigation.TouchButtonTrigger = "N" + down + "R";
                            StartCommunicating("pressed:N" + down + "R");
                        }
                    }
                    else if (!xAxisOnly && (pitch < -tilt && roll < -maxZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle))
                    {
                        if (Navigation.TouchButtonTrigger != "N" + up + "L")
                        {
                            Navigation.TouchButtonTrigger = "N" + up + "L";
                            StartCommunicating("pressed:N" + up + "L");
                        }
                    }
                    else if (!xAxisOnly && (pitch < -tilt && roll > -minZTilt && Math.Abs(roll) < maxAngle && Math.Abs(pitch) < maxAngle && Navigation.TouchButtonTrigger != "N" + down + "L"))
                    {
                        Navigation.TouchButtonTrigger = "N" + down + "L";
                        StartCommunicating("pressed:N" + down + "L");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Sends only while clientSocket exists and reports Connected; other code calls
        /// StartCommunicating directly without this check.
        /// </summary>
        private void TryCommunicate(string v)
        {
            if (clientSocket != null && clientSocket.Connected)
            {
                StartCommunicating(v);
            }
        }

        /// <summary>
        /// The switch drives the full on/off path, including the saved setting in
        /// TurnOffNaviMotion.
        /// </summary>
        private void OnMotionToggledEvent(object sender, ToggledEventArgs e)
        {
            if (MotionControlSwitch.IsToggled)
            {
                TurnOnNaviMotion();
            }
            else
            {
                TurnOffNaviMotion();
            }
        }

        /// <summary>
        /// Pauses both sensor sources and clears motionControl, but keeps the handlers attached and
        /// the saved setting unchanged, so TurnOnNaviMotionTemp can resume.
        /// </summary>
        private void TurnOffNaviMotionTemp()
        {
            Accelerometer.Stop();
            CrossDeviceSensors.Current.Accelerometer.StopReading();
            motionControl = false;
        }

        /// <summary>
        /// Full shutdown: turns the switch off, sets the pad trigger to "yellowGlow", stops both
        /// sensor sources whatever the platform, and removes the handler attached for this
        /// platform. With save set, "MotionControl" is stored as false.
        /// </summary>
        private async void TurnOffNaviMotion(bool save = true)
        {
            MotionControlSwitch.IsToggled = false;
            Navigation.TouchButtonTrigger = "yellowGlow";
            Accelerometer.Stop();
            CrossDeviceSensors.Current.Accelerometer.StopReading();
            if (Device.RuntimePlatform == Device.Android)
            {
                Accelerometer.ReadingChanged -= NaviAndroid;
            }
            else
            {
                CrossDeviceSensors.Current.Accelerometer.OnReadingChanged -= NaviIOS;
            }
            motionControl = false;
            if (save)
            {
                Application.Current.Properties.Remove("MotionControl");
                Application.Current.Properties.Add("MotionControl", motionControl);
                await Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Restarts readings without subscribing a handler; readings only reach NaviAndroid or
        /// NaviIOS while the handler added by EnableNaviAssist is still attached.
        /// </summary>
        private void TurnOnNaviMotionTemp()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                Accelerometer.Start(SensorSpeed.Game);
            }
            else
            {
                CrossDeviceSensors.Current.Accelerometer.StartReading(-1);
            }
            motionControl = true;
        }
    }
}
