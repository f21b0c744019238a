// Stand-in for Xamarin.Essentials.DeviceInfo (replacement written for this project): the name and kind of the stand-in Android device, a phone.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Name => Android.OS.Build.Model;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public enum DeviceIdiom
    {
        Phone,
        Tablet
    }
}
