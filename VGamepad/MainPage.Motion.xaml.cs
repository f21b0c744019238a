/*
 * Handles the motion, continuous-touch and body-tracking options of the gamepad page. Navigation
 * motion, joystick 1 motion, joystick 2 motion and the body tracker are kept mutually exclusive.
 * Turning on any motion mode first shuts down the other modes and the body tracker, and enabling
 * the body tracker turns all motion off. Joystick motion reads the accelerometer through
 * Xamarin.Essentials on Android and through Plugin.DeviceSensors on other platforms. Each reading
 * becomes a "pitch,roll" string written to the joystick held in currentJoyMotion. Button presses
 * and body events go out as text commands through StartCommunicating, and most switch handlers
 * persist their setting in Application.Current.Properties.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.DeviceSensors;
using VGamepad.CustomControls;
using Plugin.StoreReview;
using Acr.UserDialogs;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Navigation
        /// </summary>
        private async void TurnOnNaviMotion()
        {
            // Shuts down the body tracker and both joystick motion modes before navigation motion
            // takes over, so only one source drives input at a time.
            DisableBodyTracker();
            MotionControlSwitch.IsToggled = true;
            TurnOffJoy1Motion(true);
            TurnOffJoy2Motion(true);
            Navigation.TouchButtonTrigger = "redGlow";
            EnableNaviAssist();
            // Setting motionControl to true makes JoyMotionIOS and JoyMotionAndroid ignore
            // readings, even if a joystick handler is still subscribed.
            motionControl = true;
            // Properties.Add throws on an existing key, so the key is removed first. Every
            // persisted setting in this class uses the same remove, add and save sequence.
            Application.Current.Properties.Remove("MotionControl");
            Application.Current.Properties.Add("MotionControl", motionControl);
            await Application.Current.SavePropertiesAsync();
        }

        private void SuggestMotionControl()
        {
            // AskMotionControl runs on a thread-pool thread, so the dialog wait does not block the
            // caller. For the same reason, the switch change inside it is posted back to the main
            // thread.
            Task.Run(() =>
            {
                AskMotionControl();
            });
        }

        private async void AskMotionControl()
        {
            // A non-null confirmConfig means this prompt is already open. The three flags mark
            // other prompts in use, so the question is only asked when no other dialog is active.
            if (confirmConfig == null && !getIPInUse && !reEnterIPInUse && !getPassInUse)
            {
                confirmConfig = new ConfirmConfig()
                {
                    OkText = "Yes",
                    CancelText = "No",
                    Title = "Do you want to enable Motion Control?"
                };

                // confirmConfig is assigned before the await, so a second concurrent call sees it
                // as non-null and takes the retry branch instead of opening a second dialog.
                var result = await UserDialogs.Instance.ConfirmAsync(confirmConfig);
                // Only a "Yes" answer while joystick 1 motion is off flips the switch. A "No"
                // answer or an already-on switch leaves it unchanged.
                if (result && !Joy1MotionSwitch.IsToggled)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Joy1MotionSwitch.IsToggled = true;
                    });
                }
                // Clearing the guard lets a later call ask again.
                confirmConfig = null;
                player.FullScreen();
            }
            else
            {
                // When a dialog is busy, this calls WaitForConnection(3000) and then calls itself
                // again, so retries repeat until the guard and all three flags are clear.
                WaitForConnection(3000);
                AskMotionControl();
            }
        }

        private async void ReverseToggledEvent(object sender, ToggledEventArgs e)
        {
            // The up and down command letters are swapped between the two states. rollDirection
            // becomes the sign applied to roll in the joystick handlers: -1 when reversed and 1
            // when normal. It is 0 in either state when xAxisOnly is set, because the x-axis
            // setting takes precedence.
            if (ReverseSwitch.IsToggled)
            {
                up = "U";
                down = "D";
                reverse = true;
                // With xAxisOnly, rollDirection is 0, so the joystick handlers always produce a
                // roll of 0.
                rollDirection = xAxisOnly ? 0 : -1;
                Application.Current.Properties.Remove("Reverse");
                Application.Current.Properties.Add("Reverse", reverse);
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                up = "D";
                down = "U";
                reverse = false;
                if (xAxisOnly)
                    rollDirection = 0;
                else
                    rollDirection = 1;
                Application.Current.Properties.Remove("Reverse");
                Application.Current.Properties.Add("Reverse", reverse);
                await Application.Current.SavePropertiesAsync();
            }
        }

        private async void XaxisToggledEvent(object sender, ToggledEventArgs e)
        {
            // Keeps rollDirection consistent with the reverse setting. X-axis-only forces 0, and
            // turning it off restores -1 or 1 depending on reverse. This mirrors the logic in
            // ReverseToggledEvent.
            if (XaxisSwitch.IsToggled)
            {
                xAxisOnly = true;
                rollDirection = 0;
                XAxisOnly(true);
                Application.Current.Properties.Remove("xAxisOnly");
                Application.Current.Properties.Add("xAxisOnly", xAxisOnly);
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                xAxisOnly = false;
                if (reverse)
                    rollDirection = -1;
                else
                    rollDirection = 1;
                XAxisOnly(false);
                Application.Current.Properties.Remove("xAxisOnly");
                Application.Current.Properties.Add("xAxisOnly", xAxisOnly);
                await Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Derives the motion thresholds from the slider value v. The (int) casts truncate toward
        /// zero, so v = 2.5 gives a pitchDeadZone of 22. With v = 2: pitchDeadZone 22, tilt 37,
        /// minZTilt 25, maxZTilt 59, center 102 and androidCenter 61. joySensitivity and
        /// joyXSensitivity are 244 and 324 on Android, or 412 and 488 elsewhere. sensitivity and
        /// maxAngle stay fixed at 5 and 160 whatever v is.
        /// </summary>
        private void MinSense(double v)
        {
            SensitivitySlider.Value = v;
            sensitivity = 5;
            pitchDeadZone = (int)(20 + v);
            tilt = (int)(35 + v);
            minZTilt = (int)(27 - v);
            maxZTilt = (int)(57 + v);
            maxAngle = 160;
            // Android and other platforms use different bases and slopes, so the same slider value
            // gives different joystick gains per platform.
            joySensitivity = Device.RuntimePlatform == "Android" ? (int)(260 - v * 8) : (int)(480 - v * 34);
            joyXSensitivity = Device.RuntimePlatform == "Android" ? (int)(340 - v * 8) : (int)(540 - v * 26);
            center = (int)(120 - v * 9);
            androidCenter = (int)(65 - v * 2);

            // Re-applies the current x-axis setting after the thresholds change.
            if (xAxisOnly)
                XAxisOnly(true);
            else
                XAxisOnly(false);
        }

        private void XAxisOnly(bool v)
        {
        }

        /// <summary>
        /// Joy 1 Motion
        /// </summary>
        private void Joy1MotionToggledEvent(object sender, ToggledEventArgs e)
        {
            // Switching joystick 1 on turns off navigation motion and joystick 2 first, so only
            // one motion target is active.
            if (Joy1MotionSwitch.IsToggled)
            {
                TurnOffNaviMotion(true);
                TurnOffJoy2Motion(true);
                TurnOnJoy1Motion();
            }
            else
            {
                TurnOffJoy1Motion();
            }
        }

        /// <summary>
        /// Pauses sensor reading without unsubscribing the reading handler or clearing
        /// currentJoyMotion. TurnOnJoy1MotionTemp can therefore resume with the same handler and
        /// target. The stick is centred so it does not stay at its last tilted position.
        /// </summary>
        private void TurnOffJoy1MotionTemp()
        {
            Accelerometer.Stop();
            CrossDeviceSensors.Current.Accelerometer.StopReading();
            JoystickControl.StickPosition = "center";
            joy1Motion = false;
        }

        /// <summary>
        /// Fully disables joystick 1 motion. Both sensor APIs are stopped whatever the platform,
        /// and the platform-specific handler is unsubscribed. Removing a handler that was never
        /// added is a no-op in C#, so calling this while already off is harmless. When save is
        /// false, the off state is not persisted.
        /// </summary>
        private async void TurnOffJoy1Motion(bool save = true)
        {
            Accelerometer.Stop();
            CrossDeviceSensors.Current.Accelerometer.StopReading();
            if (Device.RuntimePlatform == Device.Android)
                Accelerometer.ReadingChanged -= JoyMotionAndroid;
            else
                CrossDeviceSensors.Current.Accelerometer.OnReadingChanged -= JoyMotionIOS;
            JoystickControl.StickPosition = "center";
            // Clearing the target means a late reading would throw inside the handler's try. That
            // exception is caught and discarded.
            currentJoyMotion = null;
            Joy1MotionSwitch.IsToggled = false;
            joy1Motion = false;
            if (save)
            {
                Application.Current.Properties.Remove("Joy1MotionSwitch");
                Application.Current.Properties.Add("Joy1MotionSwitch", joy1Motion);
                await Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Restarts only the sensor and relies on the handler still being subscribed from
        /// EnableJoyMotion. The Android path uses the Game sampling rate.
        /// </summary>
        private void TurnOnJoy1MotionTemp()
        {
            if (Device.RuntimePlatform == Device.Android)
                Accelerometer.Start(SensorSpeed.Game);
            else
                CrossDeviceSensors.Current.Accelerometer.StartReading();
            joy1Motion = true;
        }

        private void TurnOnJoy2MotionTemp()
        {
            if (Device.RuntimePlatform == Device.Android)
                Accelerometer.Start(SensorSpeed.Game);
            else
                CrossDeviceSensors.Current.Accelerometer.StartReading();
            joy2Motion = true;
        }

        /// <summary>
        /// The joystick 1 and joystick 2 on-paths differ only in which switch, flag, control and
        /// property key they touch. currentJoyMotion picks the control that the shared handlers
        /// update.
        /// </summary>
        private async void TurnOnJoy1Motion()
        {
            DisableBodyTracker();
            Joy1MotionSwitch.IsToggled = true;
            currentJoyMotion = JoystickControl;
            EnableJoyMotion();
            joy1Motion = true;
            Application.Current.Properties.Remove("Joy1MotionSwitch");
            Application.Current.Properties.Add("Joy1MotionSwitch", joy1Motion);
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Joy 2 Motion
        /// </summary>
        private void Joy2MotionToggledEvent(object sender, ToggledEventArgs e)
        {
            // Same exclusivity as joystick 1, with the roles of the two joysticks swapped.
            if (Joy2MotionSwitch.IsToggled)
            {
                TurnOffNaviMotion(true);
                TurnOffJoy1Motion(true);
                TurnOnJoy2Motion();
            }
            else
            {
                TurnOffJoy2Motion();
            }
        }

        /// <summary>
        /// Temporary pause for joystick 2. The handler subscription is kept, as in
        /// TurnOffJoy1MotionTemp.
        /// </summary>
        private void TurnOffJoy2MotionTemp()
        {
            Accelerometer.Stop();
            CrossDeviceSensors.Current.Accelerometer.StopReading();
            JoystickControl2.StickPosition = "center";
            joy2Motion = false;
        }

        /// <summary>
        /// Full shutdown for joystick 2, with the same steps and the same optional persistence as
        /// TurnOffJoy1Motion.
        /// </summary>
        private async void TurnOffJoy2Motion(bool save = true)
        {
            Accelerometer.Stop();
            CrossDeviceSensors.Current.Accelerometer.StopReading();
            if (Device.RuntimePlatform == Device.Android)
                Accelerometer.ReadingChanged -= JoyMotionAndroid;
            else
                CrossDeviceSensors.Current.Accelerometer.OnReadingChanged -= JoyMotionIOS;
            JoystickControl2.StickPosition = "center";
            currentJoyMotion = null;
            Joy2MotionSwitch.IsToggled = false;
            joy2Motion = false;
            if (save)
            {
                Application.Current.Properties.Remove("Joy2MotionSwitch");
                Application.Current.Properties.Add("Joy2MotionSwitch", joy2Motion);
                await Application.Current.SavePropertiesAsync();
            }
        }

        private async void TurnOnJoy2Motion()
        {
            DisableBodyTracker();
            Joy2MotionSwitch.IsToggled = true;
            currentJoyMotion = JoystickControl2;
            EnableJoyMotion();
            joy2Motion = true;
            Application.Current.Properties.Remove("Joy2MotionSwitch");
            Application.Current.Properties.Add("Joy2MotionSwitch", joy2Motion);
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Does nothing when Plugin.DeviceSensors reports no accelerometer, even on Android, where
        /// the reading itself comes from Xamarin.Essentials. Each call adds the handler again.
        /// Calling this twice without a TurnOff in between would run the handler twice per reading.
        /// </summary>
        private void EnableJoyMotion()
        {
            if (CrossDeviceSensors.Current.Accelerometer.IsSupported)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    Accelerometer.ReadingChanged += JoyMotionAndroid;
                    Accelerometer.Start(SensorSpeed.Game);
                }
                else
                {
                    CrossDeviceSensors.Current.Accelerometer.OnReadingChanged += JoyMotionIOS;
                    CrossDeviceSensors.Current.Accelerometer.StartReading();
                }
            }
        }

        /// <summary>
        /// Converts a raw acceleration vector into joystick coordinates. Atan2 with a non-negative
        /// second argument returns an angle between -π/2 and π/2. Multiplying by the gain and
        /// dividing by π maps that angle to the range ±gain/2.
        /// </summary>
        private void JoyMotionIOS(object sender, Plugin.DeviceSensors.Shared.DeviceSensorReadingEventArgs<Plugin.DeviceSensors.Shared.VectorReading> a)
        {
            if (!motionControl && !reArrange)
            {
                try
                {
                    // pitch uses joyXSensitivity and the negated Y axis. With a gain of 488 and a
                    // 45° tilt (π/4), the result is -122 or 122 depending on the direction of the
                    // tilt.
                    pitch = Convert.ToInt32(-Math.Atan2(a.Reading.Y, Math.Sqrt(a.Reading.X * a.Reading.X + a.Reading.Z * a.Reading.Z)) * joyXSensitivity / Math.PI);
                    roll = Convert.ToInt32(Math.Atan2(a.Reading.X, Math.Sqrt(a.Reading.Y * a.Reading.Y + a.Reading.Z * a.Reading.Z)) * joySensitivity / Math.PI);
                    // roll is shifted by center and then multiplied by rollDirection. With a raw
                    // roll of 40 and center 102, the result is 142 when normal, -142 when reversed
                    // and 0 when x-axis only.
                    roll = (roll + center) * rollDirection;
                    // The joystick receives a single "pitch,roll" string rather than separate
                    // values.
                    currentJoyMotion.StickPosition = pitch + "," + roll;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// The Android counterpart uses Xamarin.Essentials readings. It negates X for roll instead
        /// of Y for pitch, and adds androidCenter instead of center.
        /// </summary>
        private void JoyMotionAndroid(object sender, AccelerometerChangedEventArgs a)
        {
            if (!motionControl && !reArrange)
            {
                try
                {
                    pitch = Convert.ToInt32(Math.Atan2(a.Reading.Acceleration.Y, Math.Sqrt(a.Reading.Acceleration.X * a.Reading.Acceleration.X + a.Reading.Acceleration.Z * a.Reading.Acceleration.Z)) * joyXSensitivity / Math.PI);
                    // Example with v = 0: joySensitivity is 260, so a 30° tilt (π/6) gives 43
                    // after rounding. Adding androidCenter 65 gives 108, which becomes -108 when
                    // reversed.
                    roll = Convert.ToInt32(Math.Atan2(-a.Reading.Acceleration.X, Math.Sqrt(a.Reading.Acceleration.Y * a.Reading.Acceleration.Y + a.Reading.Acceleration.Z * a.Reading.Acceleration.Z)) * joySensitivity / Math.PI);
                    roll = (roll + androidCenter) * rollDirection;
                    currentJoyMotion.StickPosition = pitch + "," + roll;
                }
                catch
                {

                }
            }
        }

        private async void OnShockToggledEvent(object sender, ToggledEventArgs e)
        {
            if (ShockSwitch.IsToggled)
            {
                shock = true;
                Application.Current.Properties.Remove("Shock");
                Application.Current.Properties.Add("Shock", shock);
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                shock = false;
                Application.Current.Properties.Remove("Shock");
                Application.Current.Properties.Add("Shock", shock);
                await Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Exposes TriggerXYBAButtonById as a delegate, so another object can push press and
        /// release events for the face buttons. Each get returns a new delegate wrapping the same
        /// method.
        /// </summary>
        public Action<string, string> TriggerXYBAButton
        {
            get
            {
                return (action, button) =>
                {
                    TriggerXYBAButtonById(action, button);
                };
            }
        }

        /// <summary>
        /// Handles three action kinds. lastPressedButton, lastReleasedButton and
        /// lastUnHighlightedButton drop repeats of the same event. For example, a second "pressed"
        /// for "A" with no release in between sends nothing.
        /// </summary>
        private void TriggerXYBAButtonById(string action, string button)
        {
            if (action == "pressed")
            {
                // lastInteracted is updated on every press, including repeats that are otherwise
                // ignored.
                lastInteracted = DateTime.Now;
                if (button != lastPressedButton)
                {
                    lastPressedButton = button;
                    // The button press is sent to the connection first, and then click sound,
                    // haptic feedback, highlight and ads are handled locally.
                    StartCommunicating("pressed:" + button);
                    PlayClickAsync();
                    GiveFeedback(3);
                    buttonControl = FindButtonByName(button);
                    HighlightButton(buttonControl);
                    PersistAds();
                    // In rearrange mode, the press also raises the button's Clicked event.
                    if (reArrange)
                        buttonControl.SendClicked();
                }
            }
            else if (action == "released")
            {
                // "all" releases every face button with a single command and resets all three
                // de-duplication markers. After that, the next press of any button, even the same
                // one, goes through.
                if (button == "all")
                {
                    StartCommunicating("released:allXYBA");
                    if (!reArrange)
                    {
                        UnHighlightButton(FindButtonByName("A"));
                        UnHighlightButton(FindButtonByName("Y"));
                        UnHighlightButton(FindButtonByName("X"));
                        UnHighlightButton(FindButtonByName("B"));
                    }
                    lastPressedButton = "";
                    lastReleasedButton = "";
                    lastUnHighlightedButton = "";
                }
                else
                {
                    if (button != lastReleasedButton)
                    {
                        lastReleasedButton = button;
                        StartCommunicating("released:" + button);
                        if (!reArrange)
                        {
                            if (button.Length > 0)
                            {
                                // A release string can name several buttons at once. Each
                                // character is looked up separately, so "AB" unhighlights A and
                                // then B.
                                foreach (var item in button.ToCharArray())
                                {
                                    UnHighlightButton(FindButtonByName(item.ToString()));
                                }
                            }
                        }
                    }
                }
            }
            else if (action == "unhighlight")
            {
                if (!reArrange)
                {
                    if (button != lastUnHighlightedButton)
                    {
                        lastUnHighlightedButton = button;
                        UnHighlightButton(FindButtonByName(button));
                    }
                }
            }
        }

        /// <summary>
        /// Maps a single letter to its button control. Any other name, including multi-character
        /// names, returns null.
        /// </summary>
        private Button FindButtonByName(string buttonName)
        {
            if (buttonName == "A")
                return A;
            else if (buttonName == "B")
                return B;
            else if (buttonName == "Y")
                return Y;
            else if (buttonName == "X")
                return X;
            return null;
        }

        /// <summary>
        /// Sizes and places the continuous-touch overlay _XYBAButton so it spans the four face
        /// buttons.
        /// </summary>
        private void AdjustXYBAButton()
        {
            Rectangle XBounds = GetAbsBounds(X);
            Rectangle BBounds = GetAbsBounds(B);
            Rectangle YBounds = GetAbsBounds(Y);
            Rectangle ABounds = GetAbsBounds(A);
            // Width comes from the horizontal gap between B and X, scaled by 1000 and adjusted per
            // platform. A gap of 0.15 gives 150, then 149 on Android or 160 elsewhere.
            int diffX = (int)(Math.Abs(BBounds.Left - XBounds.Left) * 1000) + (Device.RuntimePlatform == Device.Android ? -1 : 10);
            // Height uses the controls' own Bounds rather than GetAbsBounds, with a platform
            // margin of 60 on Android or 80 elsewhere.
            int diffY = (int)(Math.Abs(Y.Bounds.Top - A.Bounds.Top) + (Device.RuntimePlatform == Device.Android ? 60 : 80));
            _XYBAButton.WidthRequest = diffX;
            _XYBAButton.HeightRequest = diffY;
            // The X offset reduces to B's left edge minus 0.01, and the Y offset reduces to Y's
            // top edge plus 0.01.
            AbsoluteLayout.SetLayoutBounds(_XYBAButton, new Rectangle(XBounds.Left + ((BBounds.Left - XBounds.Left) - 0.01), ABounds.Top + 0.01 + (YBounds.Top - ABounds.Top), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            // The overlay receives the four button rectangles in the order Y, B, A, X, followed by
            // a rectangle holding the overlay size, with -1 in both position fields.
            _XYBAButton.GiveCoordinates = new List<Rectangle>()
            {
                Y.Bounds,
                B.Bounds,
                A.Bounds,
                X.Bounds,
                new Rectangle(-1, -1, diffX, diffY)
            };
        }

        private async void XYBAToggledEvent(object sender, ToggledEventArgs e)
        {
            if (XYBASwitch.IsToggled)
            {
                // The explanation alert appears only when continuous touch goes from off to on.
                // Its wording depends on ps.
                if (!continuousTouch)
                    await ShowAlertAsync("You can now continuously touch " + (ps ? "'Triangle Cross Square Circle'" : "'A B X Y'") + " buttons in any direction and improve your gaming experience.", "Continuous Touch");
                SwitchContinuousTouch(true);
                Application.Current.Properties.Remove("ContinuousTouch");
                Application.Current.Properties.Add("ContinuousTouch", continuousTouch);
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                SwitchContinuousTouch(false);
                Application.Current.Properties.Remove("ContinuousTouch");
                Application.Current.Properties.Add("ContinuousTouch", continuousTouch);
                await Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// One flag controls both whether the overlay accepts input and whether it is shown.
        /// </summary>
        private void SwitchContinuousTouch(bool v)
        {
            continuousTouch = v;
            _XYBAButton.IsEnabled = v;
            _XYBAButton.IsVisible = v;
        }

        /// <summary>
        /// Body tracker
        /// </summary>
        private void EnableBodyTracker()
        {
            // The guide is shown only on the first use. ShowBodyGuide clears the flag itself.
            if (bodyTrackerFirstTimeUse)
                ShowBodyGuide();
            if (!noBackground)
            {
                if (ps)
                    ChangeBackground("psnone");
                else
                    ChangeBackground("xboxnone");
            }
            // Any motion mode is turned off, and the off state is persisted, before body tracking
            // starts.
            DisableMotion();
            _bodyTracker = DependencyService.Get<IBodyTracker>();
            _bodyTracker.bodyChanged += OnBodyChange;
            // The tracker is obtained from the DependencyService and subscribed to before
            // TrackBody starts, so the first events are not missed.
            _bodyTracker.TrackBody("", 0, 0, 0, 0);
            bodyTracker = true;
            // A one-shot, two-second delay before the interstitial ads button is shown on the main
            // thread.
            Device.StartTimer(TimeSpan.FromSeconds(2), () => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowInterstitialAdsButton(true, null);
                });
                return false; // True = Repeat again, False = Stop the timer
            });
        }

        /// <summary>
        /// The in-memory flag is cleared before anything is persisted, so the guide is not offered
        /// again during this run even if saving or opening fails. Any failure in these steps is
        /// swallowed.
        /// </summary>
        private async void ShowBodyGuide()
        {
            try
            {
                try
                {
                    bodyTrackerFirstTimeUse = false;
                    Application.Current.Properties.Add("BodyTrackerFirstTimeUse", bodyTrackerFirstTimeUse);
                    await Application.Current.SavePropertiesAsync();
                    await Launcher.OpenAsync(new Uri("https://docs.example/gamepad/BodyTracker-Instruction.pdf"));
                }
                catch
                {
                    return;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Body events are plain strings. A value starting with "error" turns tracking off and
        /// shows an alert. A value starting with "status" sets the background to red for a last
        /// colon-separated part of "bad", and green otherwise. Any other value is forwarded as a
        /// "body:" command.
        /// </summary>
        private async void OnBodyChange(object sender, BodyEventArgs e)
        {
            if (e.value.StartsWith("error"))
            {
                BodyTrackerSwitch.IsToggled = false;
                await ShowAlertAsync(e.value, "Warning");
            }
            else if (e.value.StartsWith("status"))
            {
                if (e.value.Split(':').LastOrDefault() == "bad")
                    ChangeBackgroundColor(Color.Red);
                else
                    ChangeBackgroundColor(Color.Green);
            }
            else
            {
                // "Down" events are throttled per limb. A value without "hand" counts as a foot,
                // and a value without "left" counts as right. If cancelBodyInterval were 500, a
                // left-hand Down 300 ms after the previous one would be dropped, while a
                // right-hand Down at that moment would still be sent.
                if (e.value.Contains("Down"))
                {
                    if (e.value.Contains("hand"))
                    {
                        if (e.value.Contains("left"))
                        {
                            if (DateTime.Now.Subtract(leftlastSent).TotalMilliseconds > cancelBodyInterval)
                            {
                                leftlastSent = DateTime.Now;
                                StartCommunicating("body:" + e.value);
                            }
                        }
                        else
                        {
                            if (DateTime.Now.Subtract(rightlastSent).TotalMilliseconds > cancelBodyInterval)
                            {
                                rightlastSent = DateTime.Now;
                                StartCommunicating("body:" + e.value);
                            }
                        }
                    }
                    else
                    {
                        if (e.value.Contains("left"))
                        {
                            if (DateTime.Now.Subtract(leftFootlastSent).TotalMilliseconds > cancelBodyInterval)
                            {
                                leftFootlastSent = DateTime.Now;
                                StartCommunicating("body:" + e.value);
                            }
                        }
                        else
                        {
                            if (DateTime.Now.Subtract(rightFootlastSent).TotalMilliseconds > cancelBodyInterval)
                            {
                                rightFootlastSent = DateTime.Now;
                                StartCommunicating("body:" + e.value);
                            }
                        }
                    }
                }
                else
                {
                    // Events that are not "Down" are sent on every call, without throttling.
                    StartCommunicating("body:" + e.value);
                }
                // A successful body event clears a red status background back to green.
                if (MyBackgroundImage.BackgroundColor != Color.Green)
                    ChangeBackgroundColor(Color.Green);
            }
        }

        /// <summary>
        /// With no colour, the background returns to transparent at full opacity. With a colour,
        /// the tint is applied at half opacity. The change is posted to the main thread.
        /// </summary>
        private void ChangeBackgroundColor(Color? toColor = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (toColor == null)
                {
                    MyBackgroundImage.BackgroundColor = Color.Transparent;
                    MyBackgroundImage.Opacity = 1;
                }
                else
                {
                    MyBackgroundImage.BackgroundColor = (Color)toColor;
                    MyBackgroundImage.Opacity = 0.5;
                }
                OnPropertyChanged("MyBackgroundImage");
            });
        }

        /// <summary>
        /// "released:allall" is sent every time, even when no tracker is active. This releases any
        /// inputs the tracker may have left held. Any exception is shown to the user as a warning
        /// instead of propagating.
        /// </summary>
        private async void DisableBodyTracker()
        {
            try
            {
                StartCommunicating("released:allall");
                if (_bodyTracker != null)
                {
                    ChangeBackgroundColor();
                    _bodyTracker.bodyChanged -= OnBodyChange;
                    _bodyTracker.Stop();
                    // Unsubscribing and nulling the tracker lets the next EnableBodyTracker obtain
                    // a fresh instance and attach its handler only once.
                    _bodyTracker = null;
                }
                bodyTracker = false;
                BodyTrackerSwitch.IsToggled = false;
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Warning");
            }
        }

        /// <summary>
        /// Each joystick turn-off uses the default save = true, so the off state is persisted.
        /// </summary>
        private void DisableMotion()
        {
            TurnOffNaviMotion(true);
            TurnOffJoy1Motion();
            TurnOffJoy2Motion();
        }

        private async void BodyTrackerToggledEvent(object sender, ToggledEventArgs e)
        {
            if (BodyTrackerSwitch.IsToggled)
            {
                EnableBodyTracker();
                // bodyTracker is set again after EnableBodyTracker, and the value that gets
                // persisted is the one set here.
                bodyTracker = true;
                Application.Current.Properties.Remove("BodyTracker");
                Application.Current.Properties.Add("BodyTracker", bodyTracker);
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                DisableBodyTracker();
                bodyTracker = false;
                Application.Current.Properties.Remove("BodyTracker");
                Application.Current.Properties.Add("BodyTracker", bodyTracker);
                await Application.Current.SavePropertiesAsync();
            }
        }

        //VALUE CHANGE EVENTS
        private async void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The slider value is stored as a double, applied to all thresholds through MinSense
            // and then persisted under "MinSensitivity".
            var slider = (Slider)sender;
            minSens = slider.Value;
            MinSense(minSens);
            Application.Current.Properties.Remove("MinSensitivity");
            Application.Current.Properties.Add("MinSensitivity", minSens);
            await Application.Current.SavePropertiesAsync();
        }
    }
}
