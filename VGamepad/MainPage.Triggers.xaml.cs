/*
 * Handles the trigger buttons of the gamepad page. A press records the button in heldButton,
 * stamps lastInteracted and highlights the button. A press also sends "pressed:" plus the button
 * text through StartCommunicating, except on iOS when player.ForceEnabled() is true. A release
 * plays a click, then either flashes the button briefly (iOS with force) or sends "released:" with
 * feedback. Each release then selects a pressure control. The file also has a repeating
 * direction-message sequence and two delegates for pressure extraction.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VGamepad
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Sends the eight direction messages clockwise from NU, then pressed:all, sleeping 100 ms
		/// after each, so one pass blocks its thread for about 900 ms. The last line queues this
		/// same method on the thread pool, so the sequence repeats.
		/// </summary>
		void autoStartCommunicating()
		{
			StartCommunicating("pressed:NU");
			System.Threading.Thread.Sleep(100);
			StartCommunicating("pressed:NUR");
			System.Threading.Thread.Sleep(100);
			StartCommunicating("pressed:NR");
			System.Threading.Thread.Sleep(100);
			StartCommunicating("pressed:NDR");
			System.Threading.Thread.Sleep(100);
			StartCommunicating("pressed:ND");
			System.Threading.Thread.Sleep(100);
			StartCommunicating("pressed:NDL");
			System.Threading.Thread.Sleep(100);
			StartCommunicating("pressed:NL");
			System.Threading.Thread.Sleep(100);
			StartCommunicating("pressed:NUL");
			System.Threading.Thread.Sleep(100);
			StartCommunicating("pressed:all");
			System.Threading.Thread.Sleep(100);
			Task.Run(() => autoStartCommunicating());
		}
		
		/// <summary>
		/// Each getter returns a new delegate that, when invoked, calls ExtractPressureData with
		/// the control's name as a string: PressureControl here, PressureControl2 below.
		/// </summary>
		public System.Action GetPressureData 
		{
			get{return new Action(() => ExtractPressureData(nameof(PressureControl)));}
		}
		public System.Action GetPressureData2 
		{
			get{return new Action(() => ExtractPressureData(nameof(PressureControl2)));}
		}
		
		void RTButton_Pressed(object sender, EventArgs e)
		{
			heldButton = (Button)sender;
			lastInteracted = DateTime.Now;
			// On iOS with force enabled, no pressed message is sent, but heldButton and
			// lastInteracted are still set and the button is still highlighted.
			if ((Device.RuntimePlatform == Device.Android) || (Device.RuntimePlatform == Device.iOS && !player.ForceEnabled()))
			{
				StartCommunicating("pressed:" + heldButton.Text);
			}
			heldButton.BackgroundColor = Color.LightYellow;
			PersistAds();
		}

		void RTButton_Released(object sender, EventArgs e)
		{
			PlayClickAsync();
			button5 = (Button)sender;
			
			if (Device.RuntimePlatform == Device.iOS && player.ForceEnabled()) {
				button5.BackgroundColor = Color.LightYellow;
				// The callback returns false, so it runs only once and clears the highlight after
				// 0.15 s; this branch sends no released message.
				Device.StartTimer(TimeSpan.FromSeconds(.15), () => {
					((Button)sender).BackgroundColor = Color.Transparent;
					return false;
				});
			}
			else
			{
				StartCommunicating("released:" + button5.Text);
				GiveFeedback(3);
				button5.BackgroundColor = Color.Transparent;
			}
			
			// A right trigger release selects pressure control 1, and a left trigger release below
			// selects 2.
			PressureControlSelected(1);
		}

		void LTButton_Pressed(object sender, EventArgs e)
		{
			heldButton = (Button)sender;
			lastInteracted = DateTime.Now;
			if ((Device.RuntimePlatform == Device.Android) || (Device.RuntimePlatform == Device.iOS && !player.ForceEnabled()))
			{
				StartCommunicating("pressed:" + heldButton.Text);
			}
			heldButton.BackgroundColor = Color.LightYellow;
			PersistAds();
		}
		void LTButton_Released(object sender, EventArgs e)
		{
			PlayClickAsync();
			button4 = (Button)sender;
			
			if (Device.RuntimePlatform == Device.iOS && player.ForceEnabled()) {
				button4.BackgroundColor = Color.LightYellow;
				Device.StartTimer(TimeSpan.FromSeconds(.15), () => {
					((Button)sender).BackgroundColor = Color.Transparent;
					return false;
				});
			}
			else
			{
				StartCommunicating("released:" + button4.Text);
				GiveFeedback(3);
				button4.BackgroundColor = Color.Transparent;
			}
			
			PressureControlSelected(2);
		}
	}
}
