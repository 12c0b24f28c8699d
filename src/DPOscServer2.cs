/*
 * Listens for OSC messages from a phone and passes each sensor reading on to DPPhoneInputManager.
 * Start registers one handler per sensor address, built as "/" + prefix + "_" + sensor name, so
 * with the prefix "P1" the gyroscope address is "/P1_Gyroscope". Every handler wraps its work in a
 * Task and hands it to the shared TaskContainer instead of calling the manager inside the OSC
 * callback itself. Three-axis sensors read floats 0 to 2 of the message, and single-value sensors
 * read float 0.
 */
using UnityEngine;


public class DPOscServer2 : SingletonMonoBehaviour<DPOscServer2>
{
    /// <summary>
    /// Must be assigned before Start runs, because Start registers every handler on it.
    /// </summary>
    public OSC server;

    // Use this for initialization
    void Start()
    {
        Debug.Log("Starting Server");

        // Changing this prefix changes all twelve registered addresses at once, so senders must
        // use the same prefix.
        var input_prefix = "P1";

        // This gyroscope handler is written inline but follows the same pattern as the named
        // handlers below. The message is captured by the closure and is only read when the
        // scheduled task runs.
        server.SetAddressHandler(string.Format("/{0}_Gyroscope", input_prefix), (OscMessage msg) => {
            TaskContainer.GetInstance().ScheduleTask(new Task(() =>
            {
                DPPhoneInputManager.Instance.PhoneInputGyroscope(msg.GetFloat(0), msg.GetFloat(1), msg.GetFloat(2));
            }));
        });

        server.SetAddressHandler(string.Format("/{0}_Accelerometer", input_prefix), OnReceivedAccelerometer);

        server.SetAddressHandler(string.Format("/{0}_GravitySensor", input_prefix), OnReceivedGravitySensor);
        server.SetAddressHandler(string.Format("/{0}_AttitudeSensor", input_prefix), OnReceivedAttitudeSensor);
        server.SetAddressHandler(string.Format("/{0}_LinearAccelerationSensor", input_prefix), OnReceivedLinearAccelerationSensor);
        server.SetAddressHandler(string.Format("/{0}_MagneticFieldSensor", input_prefix), OnReceivedMagneticFieldSensor);
        server.SetAddressHandler(string.Format("/{0}_LightSensor", input_prefix), OnReceivedLightSensor);
        server.SetAddressHandler(string.Format("/{0}_PressureSensor", input_prefix), OnReceivedPressureSensor);
        server.SetAddressHandler(string.Format("/{0}_ProximitySensor", input_prefix), OnReceivedProximitySensor);
        server.SetAddressHandler(string.Format("/{0}_HumiditySensor", input_prefix), OnReceivedHumiditySensor);
        server.SetAddressHandler(string.Format("/{0}_AmbientTemperatureSensor", input_prefix), OnReceivedAmbientTemperatureSensor);
        server.SetAddressHandler(string.Format("/{0}_StepCounter", input_prefix), OnReceivedStepCounter);

    }

    /// <summary>
    /// Besides passing the values on, this handler logs each accelerometer reading with the literal
    /// name P1_Accelerometer.
    /// </summary>
    void OnReceivedAccelerometer(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            Debug.Log(string.Format("{0}_Accelerometer({1}, {2}, {3})",
                                    "P1", msg.GetFloat(0), msg.GetFloat(1), msg.GetFloat(2)));

            DPPhoneInputManager.Instance.PhoneInputAccelerometer(msg.GetFloat(0), msg.GetFloat(1), msg.GetFloat(2));
        }));
    }

    void OnReceivedGravitySensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputGravitySensor(msg.GetFloat(0), msg.GetFloat(1), msg.GetFloat(2));
        }));
    }

    void OnReceivedAttitudeSensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputAttitudeSensor(msg.GetFloat(0), msg.GetFloat(1), msg.GetFloat(2));
        }));
    }

    void OnReceivedLinearAccelerationSensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputLinearAccelerationSensor(msg.GetFloat(0), msg.GetFloat(1), msg.GetFloat(2));
        }));
    }

    void OnReceivedMagneticFieldSensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputMagneticFieldSensor(msg.GetFloat(0), msg.GetFloat(1), msg.GetFloat(2));
        }));
    }

    /// <summary>
    /// From here on each sensor carries one value, so only float 0 of the message is read and any
    /// further arguments are ignored.
    /// </summary>
    void OnReceivedLightSensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputLightSensor(msg.GetFloat(0));
        }));
    }

    void OnReceivedPressureSensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputPressureSensor(msg.GetFloat(0));
        }));
    }

    void OnReceivedProximitySensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputProximitySensor(msg.GetFloat(0));
        }));
    }

    void OnReceivedHumiditySensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputHumiditySensor(msg.GetFloat(0));
        }));
    }

    void OnReceivedAmbientTemperatureSensor(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputAmbientTemperatureSensor(msg.GetFloat(0));
        }));
    }

    /// <summary>
    /// The step count arrives as a float and is passed on as a float without rounding.
    /// </summary>
    void OnReceivedStepCounter(OscMessage msg)
    {
        TaskContainer.GetInstance().ScheduleTask(new Task(() =>
        {
            DPPhoneInputManager.Instance.PhoneInputStepCounter(msg.GetFloat(0));
        }));
    }
}
