// Stand-in for Xamarin.Essentials.Vibration (replacement written for this project): prints the vibration the phone would make.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate(double duration)
        {
            Console.Out.WriteLine("[vibrate] " + duration.ToString(CultureInfo.InvariantCulture) + " ms");
        }
    }
}
