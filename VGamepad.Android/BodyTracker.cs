/*
 * Answers every body-tracking request by raising bodyChanged once with an "error:"-prefixed
 * message, ignoring the joint name and all trigger values; Stop does nothing.
 */
using System;

[assembly: Xamarin.Forms.Dependency(typeof(VGamepad.Droid.BodyTracker))]
namespace VGamepad.Droid
{
    public class BodyTracker : IBodyTracker
    {
        public event EventHandler<BodyEventArgs> bodyChanged;


        public void TrackBody(string joinName, float inHandForwardTrigger, float inHandUpTrigger, float inHandBackTrigger, float inFootUpTrigger)
        {
            UpdateBody("error:This feature is not supported on your device.");
        }

        public void UpdateBody(string value)
        {
            this.bodyChanged(this, new BodyEventArgs(value));
        }
        public void Stop()
        {

        }
    }
}
