/*
 * Lays out the gamepad page's controls for the PS layout and manages the overlay images, guide
 * button, LED and settings toggles that go with that layout. SetupPS writes proportional
 * AbsoluteLayout positions, chosen by platform and by screen aspect ratio. SetImagesOnButtons then
 * lays a CircleImage over each control at that control's laid-out Bounds, reusing hidden images
 * keyed by ClassId and the shared ps flag. ShowHideGuide flips ps, re-registers the device when
 * the mode changes, and moves the Guide button and LED on the main thread. MakeGlowLED starts one
 * endless background loop that pulses a frame's opacity, and the toggle handlers persist the sound
 * setting or enter and leave rearrange mode.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms.PlatformConfiguration;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.DeviceSensors;
using Acr.UserDialogs;
using System.Numerics;
using Plugin.StoreReview;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Places every control with proportional AbsoluteLayout coordinates taken from one of four
        /// tables: iOS or other platforms, each split on whether the screen is more than twice as
        /// wide as it is tall. Positions are fractions of the free space, so 0.982 puts B near the
        /// right edge and 0.984 puts View near the bottom. Nothing runs unless the width-to-height
        /// ratio is positive; for example, a 2.17 ratio takes the wide table and a 1.78 ratio takes
        /// the other.
        /// </summary>
        private void SetupPS()
        {
            ratio = screenWidth / screenHeight;
            if (ratio > 0)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Wide iOS screens: compared with the narrower table, View, Menu and
                    // JoystickControl2 sit slightly further left, Navigation slightly further
                    // right, Touchpad at 0.485 instead of 0.49, and SettingButton is not moved.
                    if (ratio > 2)
                    {
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(0.982, 0.3904, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(0.889, 0.612, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(0.886, 0.168, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(0.792, 0.393, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(0.6502, 0.356, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(0.648, 0.091, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(0.318, 0.091, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(0.319, 0.356, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.898, 0.984, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.969, 0.984, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Touchpad, new Rectangle(0.485, 0.105, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(0.0302, 0.351, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(0.648, 0.091, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.318, 0.091, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(0.653, 0.085, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.313, 0.085, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(0.246, 0.93, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(0.714, 0.93, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }
                    else
                    {
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(0.982, 0.3904, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(0.889, 0.612, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(0.886, 0.168, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(0.792, 0.393, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(0.6502, 0.356, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(0.648, 0.091, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(0.318, 0.091, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(0.319, 0.356, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.9, 0.984, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.975, 0.984, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Touchpad, new Rectangle(0.49, 0.105, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        // SettingButton is positioned only in this narrower iOS case; the other
                        // three tables leave it wherever it already was.
                        AbsoluteLayout.SetLayoutBounds(SettingButton, new Rectangle(0.49, 0.987, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(0.015, 0.351, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(0.648, 0.091, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.318, 0.091, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(0.653, 0.085, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.313, 0.085, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(0.246, 0.93, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(0.72, 0.93, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }

                    // Runs after the ratio tables so that, without a background, the smaller View
                    // and Menu sizes and their centred positions (0.425 and 0.525 across, 0.45
                    // down) override the corner positions set above; with a background only the
                    // sizes and corner radii change.
                    if (noBackground)
                    {
                        Menu.WidthRequest = 35;
                        Menu.HeightRequest = 35;
                        View.WidthRequest = 35;
                        View.HeightRequest = 35;
                        Menu.CornerRadius = 16;
                        View.CornerRadius = 16;
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.425, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.525, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        Menu.WidthRequest = 45;
                        Menu.HeightRequest = 45;
                        View.WidthRequest = 45;
                        View.HeightRequest = 45;
                        Menu.CornerRadius = 20;
                        View.CornerRadius = 20;
                    }
                }
                else
                {
                    // Non-iOS wide table: the shoulder and trigger rows sit slightly lower than on
                    // iOS, each canvas shares the exact position of its trigger and pressure
                    // control, and Touchpad is not repositioned.
                    if (ratio > 2)
                    {
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(0.975, 0.402, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(0.882, 0.6006, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(0.884, 0.176, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(0.785, 0.394, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(0.65, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(0.646, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(0.321, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(0.322, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.9, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.968, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(0.051, 0.385, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(0.646, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.321, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(0.646, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.321, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(0.255, 0.858, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(0.706, 0.858, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }
                    else
                    {
                        AbsoluteLayout.SetLayoutBounds(B, new Rectangle(0.975, 0.402, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(A, new Rectangle(0.882, 0.6006, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(0.884, 0.176, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(X, new Rectangle(0.785, 0.394, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(0.65, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(0.646, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(0.321, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(0.322, 0.363, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.9, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.968, 0.971, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        // Navigation gets a fixed 150 by 150 size in this case only; the other
                        // tables keep whatever size it already had.
                        Navigation.WidthRequest = 150;
                        Navigation.HeightRequest = 150;
                        AbsoluteLayout.SetLayoutBounds(Touchpad, new Rectangle(0.475, 0.105, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(0.025, 0.355, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(0.646, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.321, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(0.646, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.321, 0.119, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(0.235, 0.915, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(0.73, 0.915, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        MoveJoyCenterButtons(true, true);
                    }

                    // Same override as on iOS, except that with a background View and Menu are 40
                    // rather than 45 units.
                    if (noBackground)
                    {
                        Menu.WidthRequest = 35;
                        Menu.HeightRequest = 35;
                        View.WidthRequest = 35;
                        View.HeightRequest = 35;
                        View.CornerRadius = 16;
                        Menu.CornerRadius = 16;
                        AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.425, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.525, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        Menu.WidthRequest = 40;
                        Menu.HeightRequest = 40;
                        View.WidthRequest = 40;
                        View.HeightRequest = 40;
                        View.CornerRadius = 20;
                        Menu.CornerRadius = 20;
                    }

                    // On non-iOS platforms the pressure controls and their canvases are hidden
                    // after layout in both ratio cases; the iOS branch leaves their visibility
                    // unchanged here.
                    PressureControl.IsVisible = false;
                    PressureControl2.IsVisible = false;
                    canvas.IsVisible = false;
                    canvas2.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Hides, rather than removes, every overlay image of either mode, so GetCircleImage can
        /// later find and reuse them by ClassId. Both suffixes are tested because "_PSimage" does
        /// not contain "_image". ToList takes a snapshot of the children before filtering, and
        /// children with no ClassId are skipped.
        /// </summary>
        private void UnsetImagesButtons()
        {
            var elements = MainLayout.Children.ToList().Where(e => !string.IsNullOrEmpty(e.ClassId) && (e.ClassId.Contains("_image") || e.ClassId.Contains("_PSimage")));
            foreach(var element in elements)
            {
                element.IsVisible = false;
            }
        }

        /// <summary>
        /// Must run after the controls have been laid out, because each overlay copies its
        /// control's current Bounds as absolute layout bounds. All overlays are hidden first; each
        /// GetCircleImage call then makes visible only the image for the current ps mode, so the
        /// other mode's images stay hidden. Touchpad gets no overlay.
        /// </summary>
        private void SetImagesOnButtons()
        {
            UnsetImagesButtons();
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(A), A.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(B), B.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(Y), Y.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(X), X.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(View), View.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(Menu), Menu.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(LB), LB.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(RB), RB.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(LT), LT.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(RT), RT.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(JoystickControl), JoystickControl.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(JoystickControl2), JoystickControl2.Bounds);
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(Navigation), Navigation.Bounds);
        }

        /// <summary>
        /// Single-control version of SetImagesOnButtons; a control whose ClassId is "Touchpad" is
        /// left without an overlay.
        /// </summary>
        private void SetImageOnButton(View element)
        {
            if (element.ClassId == "Touchpad") { return; }
            AbsoluteLayout.SetLayoutBounds(GetCircleImage(element), element.Bounds);
        }

        /// <summary>
        /// Returns the overlay image for a control, creating it once and reusing it afterwards. The
        /// key is the button's Text when the control is exactly a Button (subclasses use ClassId),
        /// plus "_PSimage" or "_image" depending on ps. For example, button text "A" in PS mode
        /// looks for "A_PSimage" and, if none exists, loads "PSA.png". An existing image is made
        /// visible and returned without being resized.
        /// </summary>
        private CircleImage GetCircleImage(View element)
        {
            View image = null;
            string name = string.Empty;
            if (element.GetType() == typeof(Button))
            {
                var btn = (Button)element;
                name = btn.Text;
            }
            else
            {
                name = element.ClassId;
            }
            // Only images of the current mode match, so PS and non-PS overlays for the same
            // control can exist side by side in the layout.
            image = MainLayout.Children.FirstOrDefault(e => e.ClassId == name + (ps ? "_PSimage" : "_image"));
            if (image != null)
            {
                image.IsVisible = true;
                return (CircleImage)image;
            }
            // Names containing LB, RB, LT or RT share a blank image; any name containing
            // JoystickControl, including JoystickControl2, uses the same joystick image in both
            // modes; every other name maps to itself, prefixed with PS in PS mode. So "RT" gives
            // "PSBlank.png" in PS mode and "Blank.png" otherwise.
            string source = name.Contains("LB") || name.Contains("RB") || name.Contains("LT") || name.Contains("RT")?
                (ps ? "PSBlank" : "Blank") : 
                (name.Contains("JoystickControl") ? "JoystickControl" : 
                (ps ? "PS" + name : name));
            // The new image takes the control's requested size, not its laid-out size.
            image = new CircleImage
            {
                Source = source + ".png",
                Aspect = Aspect.AspectFit,
                WidthRequest = element.WidthRequest,
                HeightRequest = element.HeightRequest,
                ClassId = name + (ps ? "_PSimage" : "_image"),
                IsVisible = true
            };
            MainLayout.Children.Add(image);
            // LowerChild moves the image to the back of the layout's drawing order, so the control
            // it decorates is drawn over it.
            MainLayout.LowerChild(image);
            return (CircleImage)image;
        }

        /// <summary>
        /// Converts a laid-out element's absolute position into AbsoluteLayout proportional
        /// coordinates, where a proportional X of p places the element at p times (container width
        /// minus element width). For example, an element 100 wide at X 200 on an 800-wide screen
        /// gives 200 / 700, about 0.286. The size is left as AutoSize.
        /// </summary>
        private Rectangle GetAbsBounds(View element)
        {
            return new Rectangle(element.Bounds.X / (screenWidth - element.Width), element.Bounds.Y / (screenHeight - element.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
        }

        /// <summary>
        /// Switches between the two guide modes: visible shows xbox.png and hides the Touchpad,
        /// while not visible shows PS.png and the Touchpad, and ps is set to the opposite of
        /// visible. When a device is already registered, RegisterDevice is called only if the mode
        /// actually changes, for example ps true with visible true, and it runs before ps is
        /// updated.
        /// </summary>
        private void ShowHideGuide(bool visible)
        {
            if (registered)
            {
                if ((!ps && !visible) || (ps && visible))
                {
                    RegisterDevice();
                }
            }
            ps = !visible;
            // The visual changes are queued on the main thread, so they happen after this method
            // returns; ps and firstLoad are already updated by the time they run.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Content != null)
                {
                    if (visible)
                    {
                        Guide.ImageSource = "xbox.png";
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            AbsoluteLayout.SetLayoutBounds(Guide, new Rectangle(0.48, 0.013, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        }
                        else
                        {
                            AbsoluteLayout.SetLayoutBounds(Guide, new Rectangle(0.45, 0.013, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        }
                        Touchpad.IsVisible = false;
                    }
                    else
                    {
                        Guide.ImageSource = "PS.png";
                        
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            AbsoluteLayout.SetLayoutBounds(Guide, new Rectangle(0.49, 0.87, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                            
                        }
                        else
                        {
                            AbsoluteLayout.SetLayoutBounds(Guide, new Rectangle(0.475, 0.87, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        }
                        Touchpad.IsVisible = true;
                    }
                    // The LED is placed at the Guide's current laid-out bounds converted to
                    // proportional coordinates, then shifted by platform-specific margins; on iOS
                    // the PS layout raises it further with a -30 top margin.
                    AbsoluteLayout.SetLayoutBounds(LED, GetAbsBounds(Guide));
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        LED.Margin = new Thickness(-20, 15, 0, 0);
                        LED.CornerRadius = 25;
                        if (!visible)
                        {
                            LED.Margin = new Thickness(-20, -30, 0, 0);
                        }
                    }
                    else
                    {
                        LED.Margin = new Thickness(17, 3, 3, 3);
                        LED.CornerRadius = 30;
                    }
                    OnPropertyChanged("Guide");
                    OnPropertyChanged("Touchpad");
                }
            });
            firstLoad = false;
        }

        private void ChangeLEDColor(Color toColor)
        {
            LED.BackgroundColor = toColor;
        }

        /// <summary>
        /// Starts a pulse on the given frame's opacity. If the LED is transparent while a device is
        /// connected, it is first given a visible colour. The glowing flag lets only the first call
        /// start the loop, and the loop has no exit, so later calls change only the LED colour.
        /// </summary>
        private void MakeGlowLED(Frame frame)
        {
            if (LED.BackgroundColor == Color.Transparent && deviceConnected)
            {
                LED.BackgroundColor = Color.GhostWhite;
            }
            if (glowing) { return; }
            glowing = true;
            Task.Run(() =>
            {
                glowOpacity = 0;
                glowIncreasing = false;
                while (true)
                {
                    // The value is copied to a local so the queued main-thread update uses this
                    // step's opacity, not whatever the shared field holds when the update runs.
                    var opacity = glowOpacity;
                    Device.BeginInvokeOnMainThread(() => frame.Opacity = opacity);
                    // Direction flips at the ends of the range: from 0 the value climbs by 0.1
                    // every 100 ms until it passes 1 at about 1.1, then falls until it drops below
                    // 0.1, so one full cycle takes roughly two seconds.
                    if (glowOpacity < 0.1)
                    {
                        glowIncreasing = true;
                    }
                    else if (glowOpacity > 1)
                    {
                        glowIncreasing = false;
                    }
                    if (!glowIncreasing)
                    {
                        glowOpacity -= 0.1;
                    }
                    else
                    {
                        glowOpacity += 0.1;
                    }
                    Task.Delay(100).Wait();
                }
            });
        }

        /// <summary>
        /// Clears both prompt configurations and then asks for the password on a background thread,
        /// so the click handler returns at once; the clearing and the prompt run in that order on
        /// the same thread.
        /// </summary>
        private void ChangePass_Clicked(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                promptConfig = null;
                passPromptConfig = null;
                GetPassFromUser();
            });
        }

        /// <summary>
        /// Persists the sound setting from the switch itself rather than from the event arguments.
        /// The key is removed before it is added because adding an existing key to the properties
        /// dictionary throws, while removing a missing key does not; SavePropertiesAsync then
        /// writes the change to storage.
        /// </summary>
        private async void OnToggledEvent(object sender, ToggledEventArgs e)
        {
            if (SoundSwitch.IsToggled)
            {
                hasSound = true;
                Application.Current.Properties.Remove("HasSound");
                Application.Current.Properties.Add("HasSound", true);
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                hasSound = false;
                Application.Current.Properties.Remove("HasSound");
                Application.Current.Properties.Add("HasSound", false);
                await Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Entering rearrange mode records which joystick had motion control in joyOnMotion ("1"
        /// wins over "2" if both were on, empty if neither). It then turns motion off for both
        /// joysticks and, when motionControl is set, for navigation too, with a flag to turn it
        /// back on later, and finally shows the rearrange controls and hides the LED.
        /// </summary>
        private void RearrangeButtons(object sender, ToggledEventArgs e)
        {
            if (RearrangeSwitch.IsToggled)
            {
                reArrange = true;
                LED.IsVisible = false;
                joyOnMotion = joy1Motion ? "1" : (joy2Motion ? "2" : "");
                TurnOffJoy1MotionTemp();
                TurnOffJoy2MotionTemp();
                if (motionControl)
                {
                    TurnOffNaviMotionTemp();
                    turnNaviMotionBackOn = true;
                }
                WaitForConnection(600);
                UnselectJoysticks();
                HideShowRearrangeButtons(true);
                MyLayout.CloseView();
            }
            else
            {
                // The custom coordinates are saved before reArrange is cleared; then the LED
                // returns, all selections are cleared and AdjustXYBAButton runs.
                SaveCustomCoordinates(false);
                reArrange = false;
                LED.IsVisible = true;
                HideShowRearrangeButtons(false);
                UnselectButtons();
                UnselectCanvases();
                UnselectJoysticks();
                UnselectTouchButton();
                AdjustXYBAButton();
            }
        }
    }
}
