/*
 * Acts as a single relay point between incoming phone sensor data and game code. DPOscServer2's
 * scheduled tasks call the PhoneInput methods, and each method raises the matching event with the
 * values unchanged. Scripts such as PhoneInput subscribe to the events they need. Vector sensors
 * pass three floats and scalar sensors pass one. The instance is not kept across scene loads, and
 * all subscribers are dropped when it is destroyed.
 */
using System;
using UnityEngine;

public class DPPhoneInputManager : SingletonMonoBehaviour<DPPhoneInputManager>
{
    /// <summary>
    /// Subscribers attach with += on Instance. The three floats are the x, y and z components in
    /// the order they were received in the OSC message.
    /// </summary>
    public event Action<float, float, float> OnPhoneInputGyroscope;
    public event Action<float, float, float> OnPhoneInputAccelerometer;

    public event Action<float, float, float> OnPhoneInputGravitySensor;
    public event Action<float, float, float> OnPhoneInputAttitudeSensor;
    public event Action<float, float, float> OnPhoneInputLinearAccelerationSensor;
    public event Action<float, float, float> OnPhoneInputMagneticFieldSensor;
    public event Action<float> OnPhoneInputLightSensor;
    public event Action<float> OnPhoneInputPressureSensor;
    public event Action<float> OnPhoneInputProximitySensor;
    public event Action<float> OnPhoneInputHumiditySensor;
    public event Action<float> OnPhoneInputAmbientTemperatureSensor;
    public event Action<float> OnPhoneInputStepCounter;

    /// <summary>
    /// Each raiser checks for null first because an event with no subscribers is null, and invoking
    /// it would throw. With no subscribers the reading is simply dropped.
    /// </summary>
    public void PhoneInputGyroscope(float x, float y, float z)
    {
        if (OnPhoneInputGyroscope != null)
        {
            OnPhoneInputGyroscope.Invoke(x, y, z);
        }
    }

    public void PhoneInputAccelerometer(float x, float y, float z)
    {
        if (OnPhoneInputAccelerometer != null)
        {
            OnPhoneInputAccelerometer.Invoke(x, y, z);
        }
    }

    public void PhoneInputGravitySensor(float x, float y, float z)
    {
        if (OnPhoneInputGravitySensor != null)
        {
            OnPhoneInputGravitySensor.Invoke(x, y, z);
        }
    }

    public void PhoneInputAttitudeSensor(float x, float y, float z)
    {
        if (OnPhoneInputAttitudeSensor != null)
        {
            OnPhoneInputAttitudeSensor.Invoke(x, y, z);
        }
    }

    public void PhoneInputLinearAccelerationSensor(float x, float y, float z)
    {
        if (OnPhoneInputLinearAccelerationSensor != null)
        {
            OnPhoneInputLinearAccelerationSensor.Invoke(x, y, z);
        }
    }

    public void PhoneInputMagneticFieldSensor(float x, float y, float z)
    {
        if (OnPhoneInputMagneticFieldSensor != null)
        {
            OnPhoneInputMagneticFieldSensor.Invoke(x, y, z);
        }
    }

    public void PhoneInputLightSensor(float x)
    {
        if (OnPhoneInputLightSensor != null)
        {
            OnPhoneInputLightSensor.Invoke(x);
        }
    }

    public void PhoneInputPressureSensor(float x)
    {
        if (OnPhoneInputPressureSensor != null)
        {
            OnPhoneInputPressureSensor.Invoke(x);
        }
    }

    public void PhoneInputProximitySensor(float x)
    {
        if (OnPhoneInputProximitySensor != null)
        {
            OnPhoneInputProximitySensor.Invoke(x);
        }
    }

    public void PhoneInputHumiditySensor(float x)
    {
        if (OnPhoneInputHumiditySensor != null)
        {
            OnPhoneInputHumiditySensor.Invoke(x);
        }
    }

    public void PhoneInputAmbientTemperatureSensor(float x)
    {
        if (OnPhoneInputAmbientTemperatureSensor != null)
        {
            OnPhoneInputAmbientTemperatureSensor.Invoke(x);
        }
    }

    public void PhoneInputStepCounter(float x)
    {
        if (OnPhoneInputStepCounter != null)
        {
            OnPhoneInputStepCounter.Invoke(x);
        }
    }

    /// <summary>
    /// The flag is set before base.Awake runs, so whatever the base class does in Awake already
    /// sees false, and this object is destroyed with its scene.
    /// </summary>
    protected override void Awake()
    {
        _DontDestroyOnLoad = false;
        base.Awake();
    }

    /// <summary>
    /// Setting every event to null releases the subscribers' delegates, so the objects that
    /// subscribed are no longer referenced through this destroyed instance.
    /// </summary>
    void OnDestroy()
    {
        OnPhoneInputGyroscope = null;
        OnPhoneInputAccelerometer = null;

        OnPhoneInputGravitySensor = null;
        OnPhoneInputAttitudeSensor = null;
        OnPhoneInputLinearAccelerationSensor = null;
        OnPhoneInputMagneticFieldSensor = null;
        OnPhoneInputLightSensor = null;
        OnPhoneInputPressureSensor = null;
        OnPhoneInputProximitySensor = null;
        OnPhoneInputHumiditySensor = null;
        OnPhoneInputAmbientTemperatureSensor = null;
        OnPhoneInputStepCounter = null;
    }
}
