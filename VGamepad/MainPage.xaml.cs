/*
 * Code-behind for a gamepad page that restores saved preferences, keeps a socket link to a server
 * active and shows one-time prompts on delays. The constructor reads each setting from
 * Application.Current.Properties into a field and its switch, with the field's default used when
 * nothing is stored. It then calls Connect and starts a background loop that repeatedly passes a
 * single space to StartCommunicating, waits on WaitForConnection(3000), and compares
 * lastInteracted against idleTime and reshowAds. Several one-shot Device.StartTimer callbacks run
 * the later checks: the password prompt at 8 s, the switch restores at 1 s, and the alerts at 15,
 * 25 and 50 s. If any setup step throws, the catch skips the rest and the page is still built.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Timers;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using System.Numerics;
using Plugin.DeviceSensors;
using XYBAButton = VGamepad.CustomControls.XYBAButton;
using Acr.UserDialogs;
using VGamepad.CustomControls;
using Xamarin.Essentials;

using Vibration = Xamarin.Essentials.Vibration;
using Plugin.StoreReview;

namespace VGamepad
{
	public partial class MainPage : ContentPage
	{

		private Socket clientSocket;

		byte[] sendBuffer;
		byte[] receiveBuffer;
		/// <summary>
		/// Typed as object because it is passed as the out argument of Properties.TryGetValue
		/// elsewhere. An empty string counts as "no server known" in GuideUser, WarnLatestUpdate
		/// and AdvertiseContinuousTouchAlert.
		/// </summary>
		object serverIPaddress = "";
        /// <summary>
        /// Filled by TryGetValue in the constructor; null or an empty string triggers
        /// SetFirstControllerTheme.
        /// </summary>
        object controllerTheme = "";
		private string deviceName;

		private IPEndPoint endPoint;
		private ProgressUtils progressUtils = new ProgressUtils();

		PromptConfig promptConfig;
		PromptConfig passPromptConfig;
		ConfirmConfig confirmConfig;
		AlertConfig alertConfig;

		int uPadding = 5;
		int side = 68;
		int radialGaugeWidth = 10;
		/// <summary>
		/// With sweepAngle this spans 280 degrees: a sweep of -280 from 320 ends at 40 degrees.
		/// </summary>
		float startAngle = 320f;
		float sweepAngle = -280f;
		int attempt = 0;
		bool reEnterIPInUse = false;
		bool getIPInUse = false;
		/// <summary>
		/// Object for the same TryGetValue reason as serverIPaddress. It is read again by the 8 s
		/// timer, so a value saved in the meantime is picked up.
		/// </summary>
		object serverPass = "";
		/// <summary>
		/// Starts true and becomes false only when a non-empty password is already stored at
		/// construction.
		/// </summary>
		bool wrongPass = true;
		SKPaintSurfaceEventArgs args;
		bool hasSound = true;
		double screenWidth;
		double screenHeight;
		double ratio;
		bool getPassInUse = false;
		bool correctPassReceived = false;
		bool registered = false;
		object hasSoundObject;
		double whMultiplier = 1.2;
		int radiusMultiplier = 9;
		double scalexMultiplier = 1.1;
		double scaleyMultiplier = 1.1;
		double changeUnit = 2;

		string adType = "interstitial";

		Color color = Color.Red;
		bool recording = false;
		/// <summary>
		/// Used as the loop timer interval, which System.Timers.Timer reads in milliseconds, so 30
		/// means about 33 ticks per second.
		/// </summary>
		int moveSpeed = 30;
		bool reArrange = false;
		Button selectedButton;
		PressureControl selectedCanvas;
		TouchButton selectedTouchButton;
		JoystickControl selectedJoystick;
		Color highlightedColor = Color.Red;
		double highlightedOpacity = 0.2;
		object location;
		bool noBackground = false;
		bool ps = false;

		AudioPlayEx.IAudio player;
		object hasHapticObject;
		bool hasHaptic = true;
		bool glowing = false;
		bool deviceConnected = false;

		System.Timers.Timer loopTimer;
		/// <summary>
		/// Matches any character that is not a letter, digit or space (case is ignored), or an "s"
		/// directly after a single or double quote.
		/// </summary>
		Regex regex = new Regex("(?:[^a-z0-9 ]|(?<=['\"])s)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		Button moveButton;
		string interstitialAdId;
		bool showAds = true;
		int pitchDeadZone = 0;  //Within this pitch either way the D-pad motion stays released.

		int angle = 180;
		string up = "D";
		string down = "U";
		bool notStored = true;
		int sensitivity = 5;
		double adIntervalTime = 120;

		//device tilt
		int tilt = 0;
		int minZTilt = 0;
		int maxZTilt = 0;
		int maxAngle = 0;
		bool firstLoad = true;
		bool motionControl = false;
		object motionControlObject;
		int roll = 0;
		int pitch = 0;
		bool reverse = false;
		object reverseObject;
		bool xAxisOnly = false;
		object xAxisOnlyObject;
		int numberOfSuccess = 0;
		object numberOfSuccessObject;
		bool gameInProgress = false;
		int xZdifference = 0;
		object minSensObject;
		int joySensitivity = 0;
		int joyXSensitivity = 0;
		double minSens = 0;
		bool shock = true;
		DateTime? lastShowedAd = null;
		DateTime? lastHandledAd = null;
		bool joy1Motion = false;
		bool joy2Motion = false;
		object Joy1MotionSwitchObject;
		object Joy2MotionSwitchObject;
		JoystickControl currentJoyMotion;
		int center = 0;
		int androidCenter = 0;
		string joyOnMotion;
		object shockObject;
		Button buttonControl;  //For double click
		string lastPressedButton = "";  //For double click
		bool continuousTouch = true;  //For double click
		string lastReleasedButton = "";  //For double click
		string lastUnHighlightedButton = "";  //For double click
		object advertiseContinuousTouchObject;
		bool advertiseContinuousTouch = false;
		object continuousTouchObject;
		object warnLatestUpdateObject;
		object guidedObject;
		bool turnNaviMotionBackOn = false;

		//BodyTracker
		private bool bodyTracker = false;
		private IBodyTracker _bodyTracker;
		private int cancelBodyInterval = 400;
		private DateTime leftlastSent, rightlastSent, leftFootlastSent, rightFootlastSent;
		private object bodyTrackerFirstTimeUseObject;
		private bool bodyTrackerFirstTimeUse = true;
		string motor = "";
		string value = "";
		string red = "";
		string green = "";
		string blue = "";
		string[] sections;
		/// <summary>
		/// Seconds without interaction after which the keep-alive loop clears gameInProgress.
		/// </summary>
		short idleTime = 10;
		/// <summary>
		/// Seconds without interaction after which the keep-alive loop calls ShowAds.
		/// </summary>
		short reshowAds = 50;
		/// <summary>
		/// Until assigned it holds DateTime.MinValue, so the elapsed-seconds checks in the loop
		/// exceed both idleTime and reshowAds.
		/// </summary>
		DateTime lastInteracted;

		Button clickedButton;

		Button heldButton;
		Button button3;
		double force, glowOpacity;
		bool glowIncreasing;
		Button button4;  //To temporarily hold a centertap button subjected to a change in reference grid

		Button pressedButton;  //To get pressed button.

		int rollDirection = 1;
		double delta = 580;
		double delta2 = 550;

		string nextAd = "interstitial";  //For iOS Ads setting
		object reviewedObject;
		bool persisting = false;
		Button button5;  //Usued for completed point to complete a swipe
		 
		public MainPage()
		{
			InitializeComponent();
			try
			{
				// Keeps named font sizes on iOS from following the user's accessibility text size.
				Xamarin.Forms.PlatformConfiguration.iOSSpecific.Application.SetEnableAccessibilityScalingForNamedFontSizes(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.iOS>(), false);
				// Pattern repeated for most settings below: a stored value is cast to bool and
				// wins; otherwise the switch shows the field's default, here true.
				Application.Current.Properties.TryGetValue("HasSound", out hasSoundObject);
				if (hasSoundObject != null)
				{
					hasSound = (bool)hasSoundObject;
					SoundSwitch.IsToggled = hasSound;
				}
				else
				{
					SoundSwitch.IsToggled = hasSound;
				}

				Application.Current.Properties.TryGetValue("HasHaptic", out hasHapticObject);
				if (hasHapticObject != null)
				{
					hasHaptic = (bool)hasHapticObject;
					HapticSwitch.IsToggled = hasHaptic;
				}
				else
				{
					HapticSwitch.IsToggled = hasHaptic;
				}

				// A missing key or a stored empty string both count as no theme chosen.
				Application.Current.Properties.TryGetValue("ControllerTheme", out controllerTheme);
				if (controllerTheme == null || string.IsNullOrEmpty(controllerTheme.ToString()))
				{ 
					SetFirstControllerTheme();
				}

				Application.Current.Properties.TryGetValue("ServerPass", out serverPass);
				// Only presence is checked here; the value itself is not compared with anything.
				if (serverPass != null && !string.IsNullOrEmpty(serverPass.ToString()))
				{
					wrongPass = false;
				}
				FixLayout(false);

				// The callback fires once after 8 s because it returns false. It reads the stored
				// password again, so the prompt appears only if none has been saved by then.
				_ = Task.Run(() =>
				{ 
					Device.StartTimer(TimeSpan.FromSeconds(8), () =>
					{
						Application.Current.Properties.TryGetValue("ServerPass", out serverPass);
						if (serverPass == null || string.IsNullOrEmpty(serverPass.ToString()))
						{
							GetPassFromUser();
						}

						return false; // Returning true will repeat the event, false will stop it.
					});
				});

				Connect();

				//Keep the connection alive by continuously sending an empty signal.
				_ = Task.Run(async () =>
				{
				

					// Each pass sends one space, then waits up to 3000 ms before checking idle
					// time. With lastInteracted 60 s ago, 60 > 10 clears gameInProgress and 60 >
					// 50 calls ShowAds.
					while (true)
					{
						StartCommunicating(" "); 
						WaitForConnection(3000);
						
						if (DateTime.Now.Subtract(lastInteracted).TotalSeconds > idleTime)
						{
							gameInProgress = false;
						}

						if (DateTime.Now.Subtract(lastInteracted).TotalSeconds > reshowAds)
						{
							ShowAds();
						}

						GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
					}
				});

				player = Xamarin.Forms.DependencyService.Get<AudioPlayEx.IAudio>();

				MakeGlowLED(LED);
 
				// Created disabled with AutoReset true, so once enabled elsewhere LoopTimerEvent
				// fires every moveSpeed milliseconds until disabled.
				loopTimer = new System.Timers.Timer();
				loopTimer.Interval = moveSpeed;
				loopTimer.Enabled = false;
				loopTimer.Elapsed += LoopTimerEvent;
				loopTimer.AutoReset = true;

				// This restore and the two joystick ones below run once, 1 s after construction,
				// rather than inline.
				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					Application.Current.Properties.TryGetValue("MotionControl", out motionControlObject);
					if (motionControlObject != null)
					{
						motionControl = (bool)motionControlObject;
						MotionControlSwitch.IsToggled = motionControl;
					}
					else
					{
						MotionControlSwitch.IsToggled = motionControl;
					}
					return false;
				});

				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					Application.Current.Properties.TryGetValue("Joy1MotionSwitch", out Joy1MotionSwitchObject);
					if (Joy1MotionSwitchObject != null)
					{
						joy1Motion = (bool)Joy1MotionSwitchObject;
						Joy1MotionSwitch.IsToggled = joy1Motion;
					}
					else 
					{
						// With no stored choice for the first joystick, the default is shown and
						// SuggestJoy1MotionSwitch is offered.
						Joy1MotionSwitch.IsToggled = joy1Motion;
						SuggestJoy1MotionSwitch();
					}
					return false;
				});

				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					Application.Current.Properties.TryGetValue("Joy2MotionSwitch", out Joy2MotionSwitchObject);
					if (Joy2MotionSwitchObject != null)
					{
						joy2Motion = (bool)Joy2MotionSwitchObject;
						Joy2MotionSwitch.IsToggled = joy2Motion;
					}
					else
					{
						Joy2MotionSwitch.IsToggled = joy2Motion;
					}
					return false;
				});

				Application.Current.Properties.TryGetValue("Reverse", out reverseObject);
				if (reverseObject != null)
				{
					reverse = (bool)reverseObject;
					ReverseSwitch.IsToggled = reverse;
				}
				else
				{
					ReverseSwitch.IsToggled = reverse;
				}

				Application.Current.Properties.TryGetValue("xAxisOnly", out xAxisOnlyObject);
				if (xAxisOnlyObject != null)
				{
					xAxisOnly = (bool)xAxisOnlyObject;
					XaxisSwitch.IsToggled = xAxisOnly;
				}
				else
				{
					XaxisSwitch.IsToggled = xAxisOnly;
				}

				// The stored value may be a bool or a number. "True" parses and gives 6, "False"
				// gives 0, and something like "6" fails bool parsing and is cast to double.
				// MinSense then receives 0 when nothing is stored.
				Application.Current.Properties.TryGetValue("MinSensitivity", out minSensObject);
				if (minSensObject != null)
				{
					if (bool.TryParse(minSensObject.ToString(), out bool converted))
					{
						if (converted)
						{
							minSens = 6;
						} 
						else
						{
							minSens = 0;
						}
					} 
					else
					{
						minSens = (double)minSensObject;
					}
				}
				MinSense(minSens);

				// The slider is drawn 1.4 times larger on Android and at normal scale elsewhere.
				SensitivitySlider.Scale = Device.RuntimePlatform == "Android" ? 1.4 : 1;
				Application.Current.Properties.TryGetValue("Shock", out shockObject);
				if (shockObject != null)
				{
					shock = (bool)shockObject;
					ShockSwitch.IsToggled = shock;
				}
				else
				{
					ShockSwitch.IsToggled = shock;
				}

				// The continuous-touch notice is shown only when its key was never stored;
				// AdvertiseContinuousTouchAlert stores it, so it appears once.
				Device.StartTimer(TimeSpan.FromSeconds(15), () =>
				{
					Application.Current.Properties.TryGetValue("AdvertizeContiousTouch", out advertiseContinuousTouchObject);
					if (advertiseContinuousTouchObject != null)
					{
						advertiseContinuousTouch = (bool)advertiseContinuousTouchObject;
					}
					else
					{
						AdvertiseContinuousTouch();
					}
					return false;
				});
				
				Application.Current.Properties.TryGetValue("ContinuousTouch", out continuousTouchObject);
				if (continuousTouchObject != null)
				{
					continuousTouch = (bool)continuousTouchObject;
					XYBASwitch.IsToggled = continuousTouch;
				}
				else
				{
					XYBASwitch.IsToggled = continuousTouch;
				}

				// Applied after the switch is set so the stored or default choice takes effect at
				// startup.
				SwitchContinuousTouch(continuousTouch);

				// The update warning and the guide at 50 s run only while their keys are missing;
				// the warning stores its key itself.
				Device.StartTimer(TimeSpan.FromSeconds(25), () =>
				{
					Application.Current.Properties.TryGetValue("WarnLatestUpdate", out warnLatestUpdateObject);
					if (warnLatestUpdateObject == null)
					{
						WarnLatestUpdate();
					}
					return false;
				});

				Device.StartTimer(TimeSpan.FromSeconds(50), () =>
				{
					Application.Current.Properties.TryGetValue("Guided", out guidedObject);
					if (guidedObject == null)
					{
						GuideUser();
					}
					return false;
				});

				// A missing key leaves the field at true, meaning first use.
				Application.Current.Properties.TryGetValue("BodyTrackerFirstTimeUse", out bodyTrackerFirstTimeUseObject);
				if (bodyTrackerFirstTimeUseObject != null)
				{
					bodyTrackerFirstTimeUse = (bool)bodyTrackerFirstTimeUseObject;
				}

				// All four body-tracker timestamps start at construction time, not
				// DateTime.MinValue.
				leftlastSent = DateTime.Now;
				rightlastSent = DateTime.Now;
				leftFootlastSent = DateTime.Now;
				rightFootlastSent = DateTime.Now;			
			}
			catch 
			{			
			}
		}

		/// <summary>
		/// Acts only when neither a server address nor a password is known. On iOS it opens the
		/// instruction document; on other platforms it asks the audio service to guide the user and
		/// opens the web page if that call throws.
		/// </summary>
		private async void GuideUser()
		{
			if (string.IsNullOrEmpty(serverIPaddress?.ToString()))
			{
				if (string.IsNullOrEmpty(serverPass?.ToString()))
				{
					await ShowAlertAsync("Seems like you have problem connecting. Please see our instruction page to work this out.", "Welcome!");
					if (Device.RuntimePlatform == Device.iOS)
					{
						await Launcher.OpenAsync(new Uri("https://docs.example/VGamepad/VGamepad-Instruction.pdf"));
					}
					else
					{
						try
						{
							player.GuideUser();
						}
						catch 
						{
							await Launcher.OpenAsync(new Uri("https://docs.example/VGamepad"));					
						}
					}
				}
			}
		}

		/// <summary>
		/// The alert appears only when both an address and a password exist. The key is stored
		/// either way, so the 25 s timer skips this method on later launches. Properties.Add is
		/// reached only after the caller found the key absent.
		/// </summary>
		private async void WarnLatestUpdate()
		{
			if (!string.IsNullOrEmpty(serverIPaddress?.ToString()))
			{
				if (!string.IsNullOrEmpty(serverPass?.ToString()))
				{
					await ShowAlertAsync("New VGamepad ONLY works with the LATEST version of the Server-Side software. Please update Server-Side to the latest.", "ATTENTION");
				}
			}

			Application.Current.Properties.Add("WarnLatestUpdate", true);
			await Application.Current.SavePropertiesAsync();
		}

		private void AdvertiseContinuousTouch()
		{
			if (!advertiseContinuousTouch)
			{
				AdvertiseContinuousTouchAlert();
			}
		}

		/// <summary>
		/// The button names in the text follow ps: PlayStation-style symbols when true, letters
		/// otherwise. The flag is saved before the second alert, which appears only when an address
		/// and a password are both set.
		/// </summary>
		private async void AdvertiseContinuousTouchAlert()
		{
			await ShowAlertAsync("You can now continuously touch " + (ps ? "'Triangle Cross Square Circle'" : "'A B X Y'") + " buttons in any direction and improve your gaming experience.", "Continuous Touch");

			Application.Current.Properties.Add("AdvertizeContiousTouch", true);
			await Application.Current.SavePropertiesAsync();

			if (!string.IsNullOrEmpty(serverIPaddress?.ToString()))
			{
				if (!string.IsNullOrEmpty(serverPass?.ToString()))
				{
					await ShowAlertAsync("This feature requires server-side software upgrade.", "Continuous Touch");
				}
			}
		}

		/// <summary>
		/// The joystick name is appended to a fixed prefix, so "left" becomes "released:left".
		/// </summary>
		private void ReleaseCenterButton(string joystick)
		{
			StartCommunicating("released:" + joystick);
		}
	}
}
