// Stand-in for Xamarin.Essentials.Accelerometer (replacement written for this project): readings come from the stand-in device's sensor, in G.
using System;
using System.Numerics;
using Android.Hardware;

namespace Xamarin.Essentials
{
    public enum SensorSpeed
    {
        Game
    }

    public readonly struct AccelerometerData
    {
        public AccelerometerData(float x, float y, float z)
        {
            Acceleration = new Vector3(x, y, z);
        }

        public Vector3 Acceleration { get; }
    }

    public class AccelerometerChangedEventArgs : EventArgs
    {
        public AccelerometerChangedEventArgs(AccelerometerData reading)
        {
            Reading = reading;
        }

        public AccelerometerData Reading { get; }
    }

    public static class Accelerometer
    {
        const float StandardGravity = 9.80665f;
        static readonly object gate = new object();

        public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring { get; private set; }

        /// <summary>
        /// The speed argument is ignored here, while Xamarin.Essentials uses it to set the sensor's
        /// update rate.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed)
        {
            lock (gate)
            {
                // A second Start returns quietly here, unlike Xamarin.Essentials, which throws
                // when monitoring has already started.
                if (IsMonitoring)
                {
                    return;
                }
                AccelerometerSensor.Reading += OnSensorReading;
                IsMonitoring = true;
            }
        }

        public static void Stop()
        {
            lock (gate)
            {
                if (!IsMonitoring)
                {
                    return;
                }
                AccelerometerSensor.Reading -= OnSensorReading;
                IsMonitoring = false;
            }
        }

        static void OnSensorReading(float x, float y, float z)
        {
            var data = new AccelerometerData(x / StandardGravity, y / StandardGravity, z / StandardGravity);
            ReadingChanged?.Invoke(null, new AccelerometerChangedEventArgs(data));
        }
    }
}
