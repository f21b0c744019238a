// Stand-in for Xamarin.Essentials.DeviceInfo (replacement written for this project): the name of the stand-in Android device.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Name => Android.OS.Build.Model;
    }
}
