/*
 * Sizes and positions the gamepad's on-screen controls once the page has real dimensions, choosing
 * values from the platform and the page's width-to-height ratio. FixLayout checks that the main
 * page has been measured, and if not it schedules itself again on a short timer until it has. It
 * then optionally scales the buttons and fixes control sizes, places each control with
 * AbsoluteLayout bounds for one of four platform and ratio cases, and reapplies the background
 * theme. Last, it hides the pressure controls and shows the center markers when the player reports
 * force input off, and recomputes the delta fields from the ratio.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace VGamepad
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Pass fromReset as true to re-place controls without scaling them again. The size changes
		/// below multiply the current values, so each call with fromReset false compounds them: a
		/// WidthRequest of 60 with a whMultiplier of 1.2 becomes 72, then 86.4. The timer retry at
		/// the end calls FixLayout() with no argument, so it always scales.
		/// </summary>
		private void FixLayout(bool fromReset = false){
			// A page's Width stays at -1 until Xamarin.Forms has laid it out, so the check for
			// more than 10 skips layout until a real size exists and falls to the retry timer
			// instead.
			if(App.Current.MainPage!= null && App.Current.MainPage.Width > 10){
					// A new ad view is created and appended to MainLayout each time this branch
					// runs.
					CustomControls.AdControlView adView= new CustomControls.AdControlView();
				this.MainLayout.Children.Add(adView);
				screenWidth = App.Current.MainPage.Width;
				screenHeight = App.Current.MainPage.Height;
				// The ratio picks the layout case. A width of 812 over a height of 375 gives about
				// 2.165, which takes a ratio > 2 branch; 667 over 375 gives about 1.78, which on
				// iOS takes the 1.6 to 2 branch.
				ratio = screenWidth/ screenHeight;
				if(Device.RuntimePlatform == "iOS"){
					// On iOS both status LEDs share one spot near the top center. The 0 to 1 x and
					// y values are read as fractions only when the element's layout flags make its
					// position proportional.
					AbsoluteLayout.SetLayoutBounds(this.GreenLED, new Rectangle(0.468,0.006, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					AbsoluteLayout.SetLayoutBounds(this.RedLED, new Rectangle(0.468,0.006, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				}
				// Wide iOS screens get their own padding and positions. Every other platform, and
				// iOS at a ratio of 1.6 or less, goes to the else branch below.
				if(ratio > 1.6 && Device.RuntimePlatform == "iOS") {
					if(!fromReset){
						// Each button has its width and height multiplied by whMultiplier and its
						// ScaleX and ScaleY multiplied by their own factors. radiusMultiplier is
						// added to CornerRadius, not multiplied.
						LB.WidthRequest *= whMultiplier; LB.HeightRequest *= whMultiplier; LB.CornerRadius = LB.CornerRadius + radiusMultiplier; LB.ScaleX = LB.ScaleX * scalexMultiplier; LB.ScaleY = LB.ScaleY * scaleyMultiplier;
						LT.WidthRequest *= whMultiplier; LT.HeightRequest *= whMultiplier; LT.CornerRadius = LT.CornerRadius + radiusMultiplier; LT.ScaleX = LT.ScaleX * scalexMultiplier; LT.ScaleY = LT.ScaleY * scaleyMultiplier;
						RT.WidthRequest *= whMultiplier; RT.HeightRequest *= whMultiplier; RT.CornerRadius = RT.CornerRadius + radiusMultiplier; RT.ScaleX = RT.ScaleX * scalexMultiplier; RT.ScaleY = RT.ScaleY * scaleyMultiplier;
						RB.WidthRequest *= whMultiplier; RB.HeightRequest *= whMultiplier; RB.CornerRadius = RB.CornerRadius + radiusMultiplier; RB.ScaleX = RB.ScaleX * scalexMultiplier; RB.ScaleY = RB.ScaleY * scaleyMultiplier;
						X.WidthRequest *= whMultiplier; X.HeightRequest *= whMultiplier; X.CornerRadius = X.CornerRadius + radiusMultiplier; X.ScaleX = X.ScaleX * scalexMultiplier; X.ScaleY = X.ScaleY * scaleyMultiplier;
						Y.WidthRequest *= whMultiplier; Y.HeightRequest *= whMultiplier; Y.CornerRadius = Y.CornerRadius + radiusMultiplier; Y.ScaleX = Y.ScaleX * scalexMultiplier; Y.ScaleY = Y.ScaleY * scaleyMultiplier;
						A.WidthRequest *= whMultiplier; A.HeightRequest *= whMultiplier; A.CornerRadius = A.CornerRadius + radiusMultiplier; A.ScaleX = A.ScaleX * scalexMultiplier; A.ScaleY = A.ScaleY * scaleyMultiplier;
						B.WidthRequest *= whMultiplier; B.HeightRequest *= whMultiplier; B.CornerRadius = B.CornerRadius + radiusMultiplier; B.ScaleX = B.ScaleX * scalexMultiplier; B.ScaleY = B.ScaleY * scaleyMultiplier;
						Menu.WidthRequest *= whMultiplier; Menu.HeightRequest *= whMultiplier; Menu.CornerRadius = Menu.CornerRadius + radiusMultiplier; Menu.ScaleX = Menu.ScaleX * scalexMultiplier; Menu.ScaleY = Menu.ScaleY * scaleyMultiplier;
						View.WidthRequest *= whMultiplier; View.HeightRequest *= whMultiplier; View.CornerRadius = View.CornerRadius + radiusMultiplier; View.ScaleX = View.ScaleX * scalexMultiplier; View.ScaleY = View.ScaleY * scaleyMultiplier;
						///////////Joysticks///////////////
						JoystickControl.WidthRequest = 150; JoystickControl.HeightRequest = 150; JoystickControl2.WidthRequest = 150; JoystickControl2.HeightRequest = 150;
						// In this branch the center buttons are moved right after the joystick
						// sizes change, before the joysticks get their new bounds further down.
						MoveJoyCenterButtons(true, true);
						///////////////////////////////////
						canvas.WidthRequest = 80; canvas.HeightRequest = 80; 
						canvas2.WidthRequest = 80; canvas2.HeightRequest = 80;
						PressureControl.WidthRequest = 80; PressureControl.HeightRequest = 80;
						PressureControl2.WidthRequest = 80; PressureControl2.HeightRequest = 80;
						Navigation.WidthRequest = 150; Navigation.HeightRequest = 150;
					}
					
					// Above a ratio of 2, every button, both joysticks, the View and Menu buttons
					// and Navigation are placed explicitly. StickLayout padding and the reset
					// button's font and padding are also changed, which happens only in this iOS
					// case.
					if(ratio > 2){
						SettingLayout.Padding = new Thickness(38,5,0,0);
						StickLayout.Padding = new Thickness(105,5,5,5);
						ResetButton.FontSize = 14;
						ResetButton.Padding = 5;
						
						AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(0.59, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.33, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						// canvas and canvas2 sit slightly right of the pressure controls here, at
						// 0.592 and 0.34 against 0.59 and 0.33. In the narrower branch they
						// overlap exactly.
						AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(0.592, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.34, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(0.03, 0.15, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(0.7, 0.89, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						// MoveJoyCenterButtons is called after both joystick bounds are set, in
						// this branch and in each of the three others.
						MoveJoyCenterButtons(true, true);
						AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.87, 0.983, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.95, 0.981, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(B, new Rectangle(.975, 0.26, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(A, new Rectangle(0.868, 0.48, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(0.87, .04, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(X, new Rectangle(0.765, 0.258, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(.585, 0.27, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(0.585, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(0.34, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(0.34, 0.27, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(0.239, 0.907, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					}else{
						SettingLayout.Padding = new Thickness(5,5,0,0);
						AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(0.02, 0.15, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(0.71, 0.89, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						MoveJoyCenterButtons(true, true);
						
						AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(0.59, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.33, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(0.59, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.33, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(0.237, 0.900, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					}
				}else {
					// The same scaling as the iOS block, except that MoveJoyCenterButtons is not
					// called here after the joystick resize.
					if(!fromReset){
						LB.WidthRequest *= whMultiplier; LB.HeightRequest *= whMultiplier; LB.CornerRadius = LB.CornerRadius + radiusMultiplier; LB.ScaleX = LB.ScaleX * scalexMultiplier; LB.ScaleY = LB.ScaleY * scaleyMultiplier;
						LT.WidthRequest *= whMultiplier; LT.HeightRequest *= whMultiplier; LT.CornerRadius = LT.CornerRadius + radiusMultiplier; LT.ScaleX = LT.ScaleX * scalexMultiplier; LT.ScaleY = LT.ScaleY * scaleyMultiplier;
						RT.WidthRequest *= whMultiplier; RT.HeightRequest *= whMultiplier; RT.CornerRadius = RT.CornerRadius + radiusMultiplier; RT.ScaleX = RT.ScaleX * scalexMultiplier; RT.ScaleY = RT.ScaleY * scaleyMultiplier;
						RB.WidthRequest *= whMultiplier; RB.HeightRequest *= whMultiplier; RB.CornerRadius = RB.CornerRadius + radiusMultiplier; RB.ScaleX = RB.ScaleX * scalexMultiplier; RB.ScaleY = RB.ScaleY * scaleyMultiplier;
						X.WidthRequest *= whMultiplier; X.HeightRequest *= whMultiplier; X.CornerRadius = X.CornerRadius + radiusMultiplier; X.ScaleX = X.ScaleX * scalexMultiplier; X.ScaleY = X.ScaleY * scaleyMultiplier;
						Y.WidthRequest *= whMultiplier; Y.HeightRequest *= whMultiplier; Y.CornerRadius = Y.CornerRadius + radiusMultiplier; Y.ScaleX = Y.ScaleX * scalexMultiplier; Y.ScaleY = Y.ScaleY * scaleyMultiplier;
						A.WidthRequest *= whMultiplier; A.HeightRequest *= whMultiplier; A.CornerRadius = A.CornerRadius + radiusMultiplier; A.ScaleX = A.ScaleX * scalexMultiplier; A.ScaleY = A.ScaleY * scaleyMultiplier;
						B.WidthRequest *= whMultiplier; B.HeightRequest *= whMultiplier; B.CornerRadius = B.CornerRadius + radiusMultiplier; B.ScaleX = B.ScaleX * scalexMultiplier; B.ScaleY = B.ScaleY * scaleyMultiplier;
						Menu.WidthRequest *= whMultiplier; Menu.HeightRequest *= whMultiplier; Menu.CornerRadius = Menu.CornerRadius + radiusMultiplier; Menu.ScaleX = Menu.ScaleX * scalexMultiplier; Menu.ScaleY = Menu.ScaleY * scaleyMultiplier;
						View.WidthRequest *= whMultiplier; View.HeightRequest *= whMultiplier; View.CornerRadius = View.CornerRadius + radiusMultiplier; View.ScaleX = View.ScaleX * scalexMultiplier; View.ScaleY = View.ScaleY * scaleyMultiplier;
						////////////JOYSTICKS////////////
						JoystickControl.WidthRequest = 150; JoystickControl.HeightRequest = 150; JoystickControl2.WidthRequest = 150; JoystickControl2.HeightRequest = 150;
						/////////////////////////////////
						canvas.WidthRequest = 80; canvas.HeightRequest = 80; 
						canvas2.WidthRequest = 80; canvas2.HeightRequest = 80;
						PressureControl.WidthRequest = 80; PressureControl.HeightRequest = 80;
						PressureControl2.WidthRequest = 80; PressureControl2.HeightRequest = 80;
						Navigation.WidthRequest = 150; Navigation.HeightRequest = 150;
					}
					// The positions match the wide iOS case. This branch does not touch
					// StickLayout or the reset button, and SettingLayout gets a padding of
					// 3,7,0,3.
					if(ratio > 2){
						SettingLayout.Padding = new Thickness(3,7,0,3);
							AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(0.59, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
							AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.33, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(0.592, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.34, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(0.03, 0.15, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(0.7, 0.89, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						MoveJoyCenterButtons(true, true);
						AbsoluteLayout.SetLayoutBounds(View, new Rectangle(0.87, 0.983, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0.95, 0.981, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(B, new Rectangle(.975, 0.26, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(A, new Rectangle(0.868, 0.48, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(Y, new Rectangle(0.87, .04, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(X, new Rectangle(0.765, 0.258, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(RB, new Rectangle(.585, 0.27, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(RT, new Rectangle(0.585, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(LT, new Rectangle(0.34, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(LB, new Rectangle(0.34, 0.27, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(0.239, 0.907, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					}else{
						// The padding is the same as in the wide branch above, so in this path
						// only the ratio test changes the control positions.
						SettingLayout.Padding = new Thickness(3,7,0,3);
						AbsoluteLayout.SetLayoutBounds(JoystickControl, new Rectangle(0.02, 0.15, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(JoystickControl2, new Rectangle(0.71, 0.89, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						MoveJoyCenterButtons(true, true);
						
						AbsoluteLayout.SetLayoutBounds(PressureControl, new Rectangle(0.59, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(PressureControl2, new Rectangle(0.33, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(canvas, new Rectangle(0.59, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(canvas2, new Rectangle(0.33, .015, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutBounds(Navigation, new Rectangle(0.237, 0.900, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					}
				}
				// The theme is reapplied after every layout pass, whichever branch ran.
				ChangeBackground(controllerTheme.ToString());
				// With force input off, both pressure controls and their canvases are hidden and
				// the left and right center markers are shown.
				if(!player.ForceEnabled()){
					canvas.IsVisible= false;
					PressureControl.IsVisible = false;
					canvas2.IsVisible = false;
					PressureControl2.IsVisible = false;
					LeftCenter.IsVisible= true;
					RightCenter.IsVisible = true;
					// On iOS, delta becomes ratio times 580. Elsewhere, its current value is
					// multiplied by ratio, so each call multiplies it again. At a ratio of 2.16,
					// iOS gives 1252.8.
					delta = ratio * (Device.RuntimePlatform == "iOS" ? 580 : delta);
					// delta2 follows the same rule with 590, which gives 1274.4 at a ratio of 2.16
					// on iOS.
					delta2 = ratio * (Device.RuntimePlatform == "iOS" ? 590 : delta2);
				}
			}
			else{
				// The callback returns false, so the timer fires once, 0.15 seconds later. Each
				// retry that still finds no usable width schedules another, so the loop runs until
				// the page has been measured.
				Device.StartTimer(TimeSpan.FromSeconds(.15), () =>{FixLayout();return false;});
			}
		}
	}
}
