// Stand-in for Plugin.DeviceSensors.Shared (replacement written for this project): the sensor interfaces and reading types the app uses.
using System;

namespace Plugin.DeviceSensors.Shared
{
    public interface IDeviceSensors
    {
        IDeviceSensor<VectorReading> Accelerometer { get; }
    }

    public interface IDeviceSensor<TReading>
    {
        bool IsSupported { get; }

        event EventHandler<DeviceSensorReadingEventArgs<TReading>> OnReadingChanged;

        void StartReading(int readingInterval = -1);

        void StopReading();
    }

    public class DeviceSensorReadingEventArgs<TReading> : EventArgs
    {
        public DeviceSensorReadingEventArgs(TReading reading)
        {
            Reading = reading;
        }

        public TReading Reading { get; }
    }

    public class VectorReading
    {
        public VectorReading(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }
}
