// Stand-in for Xamarin.Essentials.HapticFeedback (replacement written for this project): prints the haptic feedback the phone would give.
using System;

namespace Xamarin.Essentials
{
    public enum HapticFeedbackType
    {
        Click
    }

    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type)
        {
            Console.Out.WriteLine("[haptic] " + type);
        }
    }
}
