// Stand-in for Android's OS services, sound, sensors and Java base object (replacement written for this project): a plain stand-in device, the click sound is printed.
using System;

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Build
    {
        public static string Model => "Pixel 7";
    }

    public enum WakeLockFlags
    {
        Full = 0x1a
    }

    public class PowerManager
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock();
        }

        // Reference counted like Android's: every Acquire needs a Release; releasing an unheld lock throws.
        public class WakeLock
        {
            int count;

            public bool IsHeld => count > 0;

            public void Acquire()
            {
                count++;
            }

            public void Release()
            {
                if (count == 0)
                {
                    throw new InvalidOperationException("WakeLock under-locked");
                }
                count--;
            }
        }
    }
}

namespace Android.Media
{
    public enum SoundEffect
    {
        Click = 0
    }

    public class AudioManager
    {
        public void PlaySoundEffect(SoundEffect effectType)
        {
            Console.WriteLine("[sound] " + effectType.ToString().ToLowerInvariant());
        }
    }
}

namespace Android.Media.Audiofx
{
    public class HapticGenerator
    {
        public static bool IsAvailable => false;
    }
}

namespace Android.Hardware
{
    // Not an Android class: the stand-in device's accelerometer. The launcher reports readings (m/s²).
    public static class AccelerometerSensor
    {
        public static event Action<float, float, float> Reading;

        public static void Report(float x, float y, float z)
        {
            Reading?.Invoke(x, y, z);
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        void IDisposable.Dispose()
        {
        }
    }
}
