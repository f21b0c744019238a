/*
 * Platform body tracker: TrackBody starts tracking a named joint with four float trigger values,
 * bodyChanged delivers string values, and Stop ends the tracking.
 */
using System;

namespace VGamepad
{
    public interface IBodyTracker
    {
        event EventHandler<BodyEventArgs> bodyChanged;

        void TrackBody(string joinName, float inHandForwardTrigger, float inHandUpTrigger, float inHandBackTrigger, float inFootUpTrigger);

        void Stop();
    }

    public class BodyEventArgs : EventArgs
    {
        public BodyEventArgs(string value)
        {
            this.value = value;
        }

        public string value { get; private set; }
    }
}
