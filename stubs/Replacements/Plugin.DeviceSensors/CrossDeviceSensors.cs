// Stand-in for Plugin.DeviceSensors (replacement written for this project): the accelerometer reads the stand-in device's sensor, in G.
using System;
using Android.Hardware;
using Plugin.DeviceSensors.Shared;

namespace Plugin.DeviceSensors
{
    public static class CrossDeviceSensors
    {
        public static IDeviceSensors Current { get; } = new DeviceSensorsImplementation();
    }

    class DeviceSensorsImplementation : IDeviceSensors
    {
        public IDeviceSensor<VectorReading> Accelerometer { get; } = new AccelerometerReader();
    }

    class AccelerometerReader : IDeviceSensor<VectorReading>
    {
        const double StandardGravity = 9.80665;
        readonly object gate = new object();
        bool reading;

        /// <summary>
        /// Always true here, while the plugin reports whether the device actually has an
        /// accelerometer.
        /// </summary>
        public bool IsSupported => true;

        public event EventHandler<DeviceSensorReadingEventArgs<VectorReading>> OnReadingChanged;

        public void StartReading(int readingInterval = -1)
        {
            lock (gate)
            {
                if (reading)
                {
                    return;
                }
                AccelerometerSensor.Reading += OnSensorReading;
                reading = true;
            }
        }

        public void StopReading()
        {
            lock (gate)
            {
                if (!reading)
                {
                    return;
                }
                AccelerometerSensor.Reading -= OnSensorReading;
                reading = false;
            }
        }

        void OnSensorReading(float x, float y, float z)
        {
            var vector = new VectorReading(x / StandardGravity, y / StandardGravity, z / StandardGravity);
            OnReadingChanged?.Invoke(this, new DeviceSensorReadingEventArgs<VectorReading>(vector));
        }
    }
}
