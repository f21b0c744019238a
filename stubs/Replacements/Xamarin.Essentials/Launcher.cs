// Stand-in for Xamarin.Essentials.Launcher (replacement written for this project): prints the address the phone would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.Out.WriteLine("[open] " + uri);
            return Task.CompletedTask;
        }
    }
}
