/*
 * Handles switching the on-screen controller theme and restoring each control's saved size and
 * position for that theme. Each theme button swaps the background image and stores the theme file
 * name under "ControllerTheme" in Application.Current.Properties. ChangeBackground queues two
 * main-thread actions: the first swaps the image and rebuilds the PlayStation or Xbox layout, and
 * the second calls ReadApplyLocations and the related setup. ReadApplyLocations reads per-theme
 * strings keyed by controllerTheme plus "_" plus a control's Text or ClassId. It turns each
 * absolute offset into the fractional position it hands to AbsoluteLayout, using the shared
 * screenWidth and screenHeight fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        // to move element using their code name
        private void MoveJoyCenterButtons(bool left = true, bool right = true)
        {
            // the magic center buttons can only be moved if force set is off
            if (!player.ForceEnabled())
            {
                // Each side is placed from its joystick's current Bounds. The left and right flags
                // let a caller move only the side whose stick it just changed.
                if (left)
                {
                    // The X value is the joystick's X divided by the free width, which is the
                    // screen width minus the stick width, with width / delta added on. For
                    // example, X = 100, width = 200 and screenWidth = 1000 give 100 / 800 = 0.125
                    // before that addition. Y uses the same free-space division, but subtracts
                    // height / delta.
                    var leftnewLocation = new Rectangle(
                        JoystickControl.Bounds.X / (screenWidth - JoystickControl.Bounds.Width) + (JoystickControl.Bounds.Width / delta),
                        JoystickControl.Bounds.Y / (screenHeight - JoystickControl.Bounds.Height) - (JoystickControl.Bounds.Height / delta),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize
                        );

                    // AutoSize for width and height lets the center button keep its own size,
                    // which is set from the requests below rather than from this rectangle.
                    AbsoluteLayout.SetLayoutBounds(LeftCenter, leftnewLocation);
                }

                if (right)
                {
                    // This mirrors the left-side formula, but width / delta2 is subtracted on X,
                    // so the right center button is offset toward the opposite side from the left
                    // one.
                    var rightnewLocation = new Rectangle(
                        JoystickControl2.Bounds.X / (screenWidth - JoystickControl2.Bounds.Width) - (JoystickControl2.Bounds.Width / delta2),
                        JoystickControl2.Bounds.Y / (screenHeight - JoystickControl2.Bounds.Height) - (JoystickControl2.Bounds.Height / delta2),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize
                    );

                    AbsoluteLayout.SetLayoutBounds(RightCenter, rightnewLocation);
                }

                // These fixed size and corner values are applied to both center buttons whenever
                // force is off, even when only one side was moved.
                LeftCenter.WidthRequest = RightCenter.WidthRequest = 130;
                LeftCenter.HeightRequest = RightCenter.HeightRequest = 130;
                LeftCenter.CornerRadius = RightCenter.CornerRadius = 80;
            }
        }

        /// <summary>
        /// The handler is async void so it can await the save. Any exception thrown after the await
        /// is not returned to a caller.
        /// </summary>
        async void ChangeToBlack(object sender, EventArgs e)
        {
            // ForceShowAds is called before any theme work, so every theme change goes through it
            // first.
            ForceShowAds();

            // ChangeBackground only queues its layout work on the main thread. Because this
            // handler runs first, controllerTheme is already updated by the time the queued
            // ReadApplyLocations builds its keys from it.
            ChangeBackground("XboxOneSBlack.png");
            // The file name itself is the theme identity. It is also the prefix of every saved
            // position key, such as "XboxOneSBlack.png_" followed by a control's Text.
            controllerTheme = "XboxOneSBlack.png";

            // Properties is a dictionary and Add throws on an existing key, so the old entry is
            // removed first. Removing a key that is not present simply returns false.
            Application.Current.Properties.Remove("ControllerTheme");
            Application.Current.Properties.Add("ControllerTheme", controllerTheme.ToString());

            // The in-memory Properties change is written to storage only by this call. Without it,
            // the theme would be lost on restart.
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// This is the same sequence as ChangeToBlack, with the green image as the theme.
        /// </summary>
        async void ChangeToGreen(object sender, EventArgs e)
        {
            // ForceShowAds runs before the background changes, as in the other theme handlers.
            ForceShowAds();

            // The background change is queued before controllerTheme changes. The queued work
            // still reads the new value, because it runs after this handler yields.
            ChangeBackground("XboxOneSGreen.png");
            controllerTheme = "XboxOneSGreen.png";

            // The old key is removed before Add, because Add throws if "ControllerTheme" already
            // exists.
            Application.Current.Properties.Remove("ControllerTheme");
            Application.Current.Properties.Add("ControllerTheme", controllerTheme.ToString());

            // The green theme is persisted here, as in the other handlers.
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// This is the same sequence as ChangeToBlack, with the white image as the theme.
        /// </summary>
        async void ChangeToWhite(object sender, EventArgs e)
        {
            // ForceShowAds runs first, as in the other theme handlers.
            ForceShowAds();

            // The image name contains neither "none" nor "ps", so ChangeBackground keeps real
            // background mode and keeps the guide shown.
            ChangeBackground("XboxOneSWhite.png");
            controllerTheme = "XboxOneSWhite.png";

            // The entry is replaced by Remove then Add, because Add on an existing key throws.
            Application.Current.Properties.Remove("ControllerTheme");
            Application.Current.Properties.Add("ControllerTheme", controllerTheme.ToString());

            // This persists the white theme so it is read back on a later launch.
            await Application.Current.SavePropertiesAsync();
        }

        // get controller positions and apply it
        private void ReadApplyLocations()
        {
            // location is a shared field reused for every lookup below. It is cleared before each
            // lookup so a value from the previous control is never applied to this one.
            location = null;
            // Button entries are keyed by theme plus "_" plus the button's Text. For example,
            // theme "XboxOneSBlack.png" and Text "LB" give the key "XboxOneSBlack.png_LB". A
            // missing key leaves location null and the control keeps its current layout.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + LB.Text, out location);
            if (location != null)
            {
                // Stored values are strings of the form width,height,x,y,cornerRadius, with dots
                // as decimal marks. An empty string is skipped just like a missing key.
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    // The split is not checked for length. Fewer than five fields makes
                    // positions[4] throw IndexOutOfRangeException.
                    var positions = locationData.Split(new char[] { ',' });

                    // The fields are parsed with InvariantCulture so that "120.5" reads the same
                    // on devices whose culture uses a comma as the decimal mark.
                    LB.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    LB.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    // The corner radius goes through Convert.ToInt32 with the current culture and
                    // must be an integer string. A value such as "12.5" throws FormatException.
                    LB.CornerRadius = Convert.ToInt32(positions[4]);

                    // Each stored absolute offset becomes a fraction of the free space. For
                    // example, x = 300 with width = 100 on a screenWidth of 900 gives 300 / 800 =
                    // 0.375. If a saved width equals the screen width, the divisor is zero and the
                    // double division yields Infinity or NaN rather than an exception.
                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    // Width and height stay AutoSize here, so the control's size comes from the
                    // WidthRequest and HeightRequest set above.
                    AbsoluteLayout.SetLayoutBounds(LB, newLocation);
                }
            }

            location = null;
            // RB follows the same read, parse and place steps as LB, under its own Text-based key.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + RB.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    // All five fields are used here: width, height, x, y and the integer corner
                    // radius in the last field.
                    RB.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    RB.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    RB.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(RB, newLocation);
                }
            }

            location = null;
            // LT is restored the same way, keyed by theme and its Text.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + LT.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    // Width and height are parsed with InvariantCulture, and the corner radius
                    // from field five must be an integer string.
                    LT.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    LT.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    LT.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(LT, newLocation);
                }
            }

            location = null;
            // RT is restored the same way, keyed by theme and its Text.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + RT.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    RT.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    RT.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    RT.CornerRadius = Convert.ToInt32(positions[4]);

                    // The offsets are divided by the free space (screen minus control size) to get
                    // the layout fraction.
                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(RT, newLocation);
                }
            }

            location = null;
            // The X face button is restored under its Text-based key.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + X.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    X.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    X.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    X.CornerRadius = Convert.ToInt32(positions[4]);

                    // The same fractional conversion applies: stored x over (screenWidth minus
                    // stored width), and stored y over (screenHeight minus stored height).
                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(X, newLocation);
                }
            }

            location = null;
            // The Y face button is restored under its Text-based key.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + Y.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    Y.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    Y.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    Y.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(Y, newLocation);
                }
            }

            location = null;
            // The A face button is restored under its Text-based key.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + A.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    A.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    A.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    A.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(A, newLocation);
                }
            }

            location = null;
            // The B face button is restored under its Text-based key.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + B.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    B.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    B.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    B.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(B, newLocation);
                }
            }

            location = null;
            // Menu is restored from its Text-based key with the same five-field format.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + Menu.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    Menu.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    Menu.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    Menu.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(Menu, newLocation);
                }
            }

            location = null;
            // View is restored from its Text-based key with the same five-field format.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + View.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    View.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    View.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    View.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(View, newLocation);
                }
            }

            location = null;
            // Guide is restored with the same five-field format, and the LED is then moved to
            // match it.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + Guide.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    Guide.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    Guide.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    Guide.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(Guide, newLocation);
                    // LED has no saved entry of its own. It takes Guide's bounds from
                    // GetAbsBounds, so it follows Guide wherever Guide was placed.
                    AbsoluteLayout.SetLayoutBounds(LED, GetAbsBounds(Guide));
                }
            }


            location = null;
            // Touchpad has no corner radius in this code. Only the first four fields are read, but
            // the same key pattern is used.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + Touchpad.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    Touchpad.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    Touchpad.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(Touchpad, newLocation);
                }
            }


            location = null;
            // Rec is restored from its Text-based key and uses all five fields.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + Rec.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    Rec.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    Rec.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    Rec.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(Rec, newLocation);
                }
            }

            // Talk is looked up without clearing location first. TryGetValue still sets the out
            // value to null when the key is missing, so a stale value is not reused.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + Talk.Text, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    Talk.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    Talk.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);
                    Talk.CornerRadius = Convert.ToInt32(positions[4]);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(Talk, newLocation);
                }
            }

            location = null;
            // The joysticks, pressure controls, canvases and Navigation are keyed by ClassId
            // instead of Text. Only width, height, x and y are read for them, so a four-field
            // string is enough.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + JoystickControl.ClassId, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    JoystickControl.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    JoystickControl.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    // The stick is placed first so that the center button can be moved afterward
                    // to follow it.
                    AbsoluteLayout.SetLayoutBounds(JoystickControl, newLocation);

                    // Only the left center button follows the first joystick. Right is passed as
                    // false so the second stick's center button is left alone.
                    MoveJoyCenterButtons(true, false);
                }
            }

            location = null;
            // The second joystick uses its own ClassId key and the same four-field format.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + JoystickControl2.ClassId, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    JoystickControl2.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    JoystickControl2.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(JoystickControl2, newLocation);

                    // The call passes left as false, and right takes its default of true, so only
                    // the right center button is moved.
                    MoveJoyCenterButtons(false);
                }
            }

            location = null;
            // PressureControl restores size and position only, with no corner radius.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + PressureControl.ClassId, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    PressureControl.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    PressureControl.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(PressureControl, newLocation);
                }
            }

            location = null;
            // PressureControl2 is restored the same way under its own ClassId key.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + PressureControl2.ClassId, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    PressureControl2.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    PressureControl2.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(PressureControl2, newLocation);
                }
            }

            location = null;
            // The canvas rectangle is built from the raw strings before the size requests are set.
            // The order does not matter, because the new values do not depend on the control's
            // current size.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + canvas.ClassId, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);

                    canvas.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    canvas.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);

                    AbsoluteLayout.SetLayoutBounds(canvas, newLocation);
                }
            }

            location = null;
            // canvas2 mirrors canvas, with its own ClassId key.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + canvas2.ClassId, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);

                    canvas2.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    canvas2.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);

                    AbsoluteLayout.SetLayoutBounds(canvas2, newLocation);
                }
            }

            location = null;
            // Navigation is restored with width, height and position from its ClassId key.
            Application.Current.Properties.TryGetValue(controllerTheme + "_" + Navigation.ClassId, out location);
            if (location != null)
            {
                var locationData = location.ToString();

                if (!string.IsNullOrEmpty(locationData))
                {
                    var positions = locationData.Split(new char[] { ',' });

                    Navigation.WidthRequest = Convert.ToDouble(positions[0], CultureInfo.InvariantCulture);
                    Navigation.HeightRequest = Convert.ToDouble(positions[1], CultureInfo.InvariantCulture);

                    var newLocation = new Rectangle(
                        Convert.ToDouble(positions[2], CultureInfo.InvariantCulture) / (screenWidth - Convert.ToDouble(positions[0], CultureInfo.InvariantCulture)),
                        Convert.ToDouble(positions[3], CultureInfo.InvariantCulture) / (screenHeight - Convert.ToDouble(positions[1], CultureInfo.InvariantCulture)),
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize);
                    AbsoluteLayout.SetLayoutBounds(Navigation, newLocation);
                }
            }
        }

        /// <summary>
        /// The click only starts the work and returns immediately. Task.Run moves the prompt flow
        /// onto a thread-pool thread instead of running it inside the UI event.
        /// </summary>
        void ChangeIP_Clicked(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                // reset
                promptConfig = null;
                // Both prompt configuration fields are cleared on the background thread before
                // GetIPfromUser runs, so it starts without the previous configs.
                passPromptConfig = null;
                // The flag passed as false is given as is. Its meaning lies inside GetIPfromUser.
                GetIPfromUser(false);
            });
        }

        // to change controller image based on image name
        void ChangeBackground(string image)
        {
            // The check is a case-insensitive substring test. Any image file name containing
            // "none" switches to no-background mode, which later decides whether buttons get their
            // own images.
            noBackground = image.ToLower().Contains("none");
            // This first queued action runs on the main thread, ahead of the second action queued
            // below, because both are queued in order.
            Device.BeginInvokeOnMainThread(() =>
            {
                Background.Source = ImageSource.FromFile(image);
                // The guide is hidden whenever the lowercase file name contains "ps" anywhere, and
                // shown otherwise.
                ShowHideGuide(!image.ToLower().Contains("ps"));
                // The PlayStation or Xbox setup is chosen from the ps field, not from the image
                // name, so the two can disagree.
                if (ps) SetupPS(); else SetupXbox();
            });
            // FixBannerAd runs on the calling thread between the two queued actions, so it can run
            // before either of them.
            FixBannerAd();
            Device.BeginInvokeOnMainThread(() =>
            {
                // Saved positions are applied only after the setup in the first queued action.
                // This lets per-theme values override whatever layout SetupPS or SetupXbox
                // produced.
                ReadApplyLocations();
                ReadApplyStick();
                // Button images are set or removed from the noBackground flag computed at the top,
                // so a theme with no background shows images on the buttons themselves.
                if (noBackground) SetImagesOnButtons(); else UnsetImagesButtons();
                // AdjustXYBAButton runs last, after all saved sizes, positions and button images
                // have been applied.
                AdjustXYBAButton();
            });
        }
    }
}
