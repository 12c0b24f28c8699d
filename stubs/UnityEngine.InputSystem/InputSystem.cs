// Stand-in for Unity's Input System (UnityEngine.InputSystem): phone sensors, present and read as the host sets them.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal abstract void Set(float[] v);

        internal static float At(float[] v, int i)
        {
            return v != null && i < v.Length ? v[i] : 0f;
        }
    }

    public abstract class InputControl<TValue> : InputControl
    {
        internal TValue value;

        public TValue ReadValue()
        {
            return value;
        }
    }

    public class Vector3Control : InputControl<Vector3>
    {
        internal override void Set(float[] v) { value = new Vector3(At(v, 0), At(v, 1), At(v, 2)); }
    }

    // Four values are x, y, z, w; fewer are Euler angles in degrees.
    public class QuaternionControl : InputControl<Quaternion>
    {
        internal override void Set(float[] v)
        {
            value = v != null && v.Length >= 4 ? new Quaternion(v[0], v[1], v[2], v[3]) : Quaternion.Euler(At(v, 0), At(v, 1), At(v, 2));
        }
    }

    public class AxisControl : InputControl<float>
    {
        internal override void Set(float[] v) { value = At(v, 0); }
    }

    public class IntegerControl : InputControl<int>
    {
        internal override void Set(float[] v) { value = (int)Math.Round(At(v, 0)); }
    }

    public abstract class InputDevice
    {
        public bool enabled { get; internal set; }
    }

    public abstract class Sensor : InputDevice
    {
        /// <summary>
        /// This is a plain stored value that has no effect on readings, unlike Unity, which asks
        /// the device for the frequency and throws NotSupportedException when the device cannot
        /// report it.
        /// </summary>
        public float samplingFrequency { get; set; }

        internal abstract InputControl reading { get; }
    }

    public class Gyroscope : Sensor
    {
        public static Gyroscope current { get { return InputSystem.Current<Gyroscope>(); } }
        public Vector3Control angularVelocity { get; } = new Vector3Control();
        internal override InputControl reading { get { return angularVelocity; } }
    }

    public class Accelerometer : Sensor
    {
        public static Accelerometer current { get { return InputSystem.Current<Accelerometer>(); } }
        public Vector3Control acceleration { get; } = new Vector3Control();
        internal override InputControl reading { get { return acceleration; } }
    }

    public class GravitySensor : Sensor
    {
        public static GravitySensor current { get { return InputSystem.Current<GravitySensor>(); } }
        public Vector3Control gravity { get; } = new Vector3Control();
        internal override InputControl reading { get { return gravity; } }
    }

    public class AttitudeSensor : Sensor
    {
        public static AttitudeSensor current { get { return InputSystem.Current<AttitudeSensor>(); } }
        public QuaternionControl attitude { get; } = new QuaternionControl();
        internal override InputControl reading { get { return attitude; } }
    }

    public class LinearAccelerationSensor : Sensor
    {
        public static LinearAccelerationSensor current { get { return InputSystem.Current<LinearAccelerationSensor>(); } }
        public Vector3Control acceleration { get; } = new Vector3Control();
        internal override InputControl reading { get { return acceleration; } }
    }

    public class MagneticFieldSensor : Sensor
    {
        public static MagneticFieldSensor current { get { return InputSystem.Current<MagneticFieldSensor>(); } }
        public Vector3Control magneticField { get; } = new Vector3Control();
        internal override InputControl reading { get { return magneticField; } }
    }

    public class LightSensor : Sensor
    {
        public static LightSensor current { get { return InputSystem.Current<LightSensor>(); } }
        public AxisControl lightLevel { get; } = new AxisControl();
        internal override InputControl reading { get { return lightLevel; } }
    }

    public class PressureSensor : Sensor
    {
        public static PressureSensor current { get { return InputSystem.Current<PressureSensor>(); } }
        public AxisControl atmosphericPressure { get; } = new AxisControl();
        internal override InputControl reading { get { return atmosphericPressure; } }
    }

    public class ProximitySensor : Sensor
    {
        public static ProximitySensor current { get { return InputSystem.Current<ProximitySensor>(); } }
        public AxisControl distance { get; } = new AxisControl();
        internal override InputControl reading { get { return distance; } }
    }

    public class HumiditySensor : Sensor
    {
        public static HumiditySensor current { get { return InputSystem.Current<HumiditySensor>(); } }
        public AxisControl relativeHumidity { get; } = new AxisControl();
        internal override InputControl reading { get { return relativeHumidity; } }
    }

    public class AmbientTemperatureSensor : Sensor
    {
        public static AmbientTemperatureSensor current { get { return InputSystem.Current<AmbientTemperatureSensor>(); } }
        public AxisControl ambientTemperature { get; } = new AxisControl();
        internal override InputControl reading { get { return ambientTemperature; } }
    }

    public class StepCounter : Sensor
    {
        public static StepCounter current { get { return InputSystem.Current<StepCounter>(); } }
        public IntegerControl stepCounter { get; } = new IntegerControl();
        internal override InputControl reading { get { return stepCounter; } }
    }

    public static class InputSystem
    {
        static readonly Dictionary<Type, Sensor> present = new Dictionary<Type, Sensor>();

        /// <summary>
        /// Each sensor's current comes from here: it is null until the host makes that type
        /// present, and then the same instance until the host removes it, whether enabled or not,
        /// whereas in Unity current is the device of that type last added or used.
        /// </summary>
        internal static T Current<T>() where T : Sensor
        {
            Sensor s;
            return present.TryGetValue(typeof(T), out s) ? (T)s : null;
        }

        public static void EnableDevice(InputDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            // Only the flag changes: readings set by the host reach the sensor whether it is
            // enabled or not, whereas Unity gives a disabled device no new state.
            device.enabled = true;
        }

        /// <summary>
        /// keepSendingEvents is ignored here, and the stub only clears enabled, while Unity uses it
        /// to let the device keep sending events while disabled.
        /// </summary>
        public static void DisableDevice(InputDevice device, bool keepSendingEvents = false)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            device.enabled = false;
        }

        static Type SensorType(string name)
        {
            Type t = typeof(Sensor).Assembly.GetType("UnityEngine.InputSystem." + name);
            if (t == null || !t.IsSubclassOf(typeof(Sensor)) || t.IsAbstract)
            {
                throw new ArgumentException("Unknown sensor: " + name);
            }
            return t;
        }

        // Makes the named sensor (class name, e.g. "Gyroscope") present, created disabled when it was absent, and sets its reading.
        internal static void HostSetSensor(string name, float[] values)
        {
            HostSetPresent(name, true);
            present[SensorType(name)].reading.Set(values);
        }

        internal static void HostSetPresent(string name, bool on)
        {
            Type t = SensorType(name);
            if (!on)
            {
                present.Remove(t);
            }
            else if (!present.ContainsKey(t))
            {
                present[t] = (Sensor)Activator.CreateInstance(t);
            }
        }

        internal static void HostReset()
        {
            present.Clear();
        }
    }
}
