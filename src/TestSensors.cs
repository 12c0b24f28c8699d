 /*
  * Enables every sensor that the Unity Input System reports as present when the component is
  * enabled, asks each for 16 samples per second, and disables them again when the component is
  * disabled. Each frame, Update builds a text block from every sensor that is both present and
  * enabled, and writes it into a UI Text. OnEnable, OnDisable and Update handle the same twelve
  * sensor types in the same order. Each method reads the static current property afresh, so a
  * sensor that appears after OnEnable runs is not enabled here and is not shown. The only state
  * kept on the component is the Text reference.
  */
 using UnityEngine;
 using UnityEngine.UI;
 using UnityEngine.InputSystem;
 
 
 public class TestSensors : MonoBehaviour
 {
     /// <summary>
     /// Must be assigned in the Inspector, because Start and Update write to it without checking
     /// for null.
     /// </summary>
     [SerializeField] Text uiText;
    
     void Start()
     {
         // Unity calls OnEnable before Start, so the sensors are already enabled here. Clearing
         // the text removes any placeholder before the first Update fills it.
         uiText.text = "";
     }
 
     /// <summary>
     /// Each present sensor is enabled and its sampling frequency is set to 16 Hz, one sensor type
     /// after another. Only the single device returned by current is touched for each type; any
     /// other device of the same type stays as it was.
     /// </summary>
     void OnEnable()
     {
         // current is null when no device of this type exists on the platform, so the null check
         // is what lets the same code run on hardware without the sensor.
         if (UnityEngine.InputSystem.Gyroscope.current != null)
         {
             // Input System sensors start disabled. Without this call, Update's enabled check
             // would skip the sensor and its values would never refresh.
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.Gyroscope.current);
             // The frequency is set after enabling, on the same device instance. The value 16 is a
             // request to the platform, which may deliver at a different rate.
             UnityEngine.InputSystem.Gyroscope.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.Accelerometer.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.Accelerometer.current);
             UnityEngine.InputSystem.Accelerometer.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.GravitySensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.GravitySensor.current);
             UnityEngine.InputSystem.GravitySensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.AttitudeSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.AttitudeSensor.current);
             UnityEngine.InputSystem.AttitudeSensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.LinearAccelerationSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.LinearAccelerationSensor.current);
             UnityEngine.InputSystem.LinearAccelerationSensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.MagneticFieldSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.MagneticFieldSensor.current);
             UnityEngine.InputSystem.MagneticFieldSensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.LightSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.LightSensor.current);
             UnityEngine.InputSystem.LightSensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.PressureSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.PressureSensor.current);
             UnityEngine.InputSystem.PressureSensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.ProximitySensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.ProximitySensor.current);
             UnityEngine.InputSystem.ProximitySensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.HumiditySensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.HumiditySensor.current);
             UnityEngine.InputSystem.HumiditySensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.AmbientTemperatureSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.AmbientTemperatureSensor.current);
             UnityEngine.InputSystem.AmbientTemperatureSensor.current.samplingFrequency = 16;
         }
         if (UnityEngine.InputSystem.StepCounter.current != null)
         {
             UnityEngine.InputSystem.InputSystem.EnableDevice(UnityEngine.InputSystem.StepCounter.current);
             // StepCounter gets the same 16 Hz request, although its value is a running count and
             // not a continuous signal.
             UnityEngine.InputSystem.StepCounter.current.samplingFrequency = 16;
         }
     }
 
     /// <summary>
     /// Undoes OnEnable for whatever device each current property returns now. If a device was
     /// added or swapped while the component was enabled, that newer device is the one disabled.
     /// Disabling acts on the shared device, so any other code reading the same sensor also stops
     /// getting updates.
     /// </summary>
     void OnDisable()
     {
         if (UnityEngine.InputSystem.Gyroscope.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.Gyroscope.current);
         }
         if (UnityEngine.InputSystem.Accelerometer.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.Accelerometer.current);
         }
         if (UnityEngine.InputSystem.GravitySensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.GravitySensor.current);
         }
         if (UnityEngine.InputSystem.AttitudeSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.AttitudeSensor.current);
         }
         if (UnityEngine.InputSystem.LinearAccelerationSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.LinearAccelerationSensor.current);
         }
         if (UnityEngine.InputSystem.MagneticFieldSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.MagneticFieldSensor.current);
         }
         if (UnityEngine.InputSystem.LightSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.LightSensor.current);
         }
         if (UnityEngine.InputSystem.PressureSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.PressureSensor.current);
         }
         if (UnityEngine.InputSystem.ProximitySensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.ProximitySensor.current);
         }
         if (UnityEngine.InputSystem.HumiditySensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.HumiditySensor.current);
         }
         if (UnityEngine.InputSystem.AmbientTemperatureSensor.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.AmbientTemperatureSensor.current);
         }
         if (UnityEngine.InputSystem.StepCounter.current != null)
         {
             UnityEngine.InputSystem.InputSystem.DisableDevice(UnityEngine.InputSystem.StepCounter.current);
         }
     }
 
     /// <summary>
     /// Rebuilds the whole display every frame from the latest sensor values. Each section is two
     /// lines, a name line and a value line, in the fixed order used in OnEnable. For example, with
     /// only the gyroscope and the light sensor active, the text has four lines.
     /// </summary>
     void Update()
     {
        // Starts empty each frame, so a sensor that is disabled or removed simply drops out of the
        // text on the next frame.
        string str = "";

         // The && stops at the null check, so enabled is never read on a missing device. Checking
         // enabled as well skips a sensor that exists but was not enabled, for example because it
         // connected after OnEnable.
         if (UnityEngine.InputSystem.Gyroscope.current != null && UnityEngine.InputSystem.Gyroscope.current.enabled)
         {
             str += "Gyroscope on\n";
             // ReadValue returns the latest state the Input System holds for the control, not a
             // fresh hardware poll. The Vector3 is shown in Unity's default ToString format.
             str += UnityEngine.InputSystem.Gyroscope.current.angularVelocity.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.Accelerometer.current != null && UnityEngine.InputSystem.Accelerometer.current.enabled)
         {
             str += "Accelerometer on\n";
             str += UnityEngine.InputSystem.Accelerometer.current.acceleration.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.GravitySensor.current != null && UnityEngine.InputSystem.GravitySensor.current.enabled)
         {
             str += "GravitySensor on\n";
             str += UnityEngine.InputSystem.GravitySensor.current.gravity.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.AttitudeSensor.current != null && UnityEngine.InputSystem.AttitudeSensor.current.enabled)
         {
             str += "AttitudeSensor on\n";
             // attitude is a Quaternion, so it is turned into Euler angles in degrees for display.
             // The identity rotation, for example, prints as (0.0, 0.0, 0.0).
             str += UnityEngine.InputSystem.AttitudeSensor.current.attitude.ReadValue().eulerAngles.ToString() + "\n";
         }
         if (UnityEngine.InputSystem.LinearAccelerationSensor.current != null && UnityEngine.InputSystem.LinearAccelerationSensor.current.enabled)
         {
             str += "LinearAccelerationSensor on\n";
             str += UnityEngine.InputSystem.LinearAccelerationSensor.current.acceleration.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.MagneticFieldSensor.current != null && UnityEngine.InputSystem.MagneticFieldSensor.current.enabled)
         {
             str += "MagneticFieldSensor on\n";
             str += UnityEngine.InputSystem.MagneticFieldSensor.current.magneticField.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.LightSensor.current != null && UnityEngine.InputSystem.LightSensor.current.enabled)
         {
             str += "LightSensor on\n";
             // LightSensor and the sensors after it report a single float each, so the text shows
             // one number instead of a vector.
             str += UnityEngine.InputSystem.LightSensor.current.lightLevel.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.PressureSensor.current != null && UnityEngine.InputSystem.PressureSensor.current.enabled)
         {
             str += "PressureSensor on\n";
             str += UnityEngine.InputSystem.PressureSensor.current.atmosphericPressure.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.ProximitySensor.current != null && UnityEngine.InputSystem.ProximitySensor.current.enabled)
         {
             str += "ProximitySensor on\n";
             str += UnityEngine.InputSystem.ProximitySensor.current.distance.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.HumiditySensor.current != null && UnityEngine.InputSystem.HumiditySensor.current.enabled)
         {
             str += "HumiditySensor on\n";
             str += UnityEngine.InputSystem.HumiditySensor.current.relativeHumidity.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.AmbientTemperatureSensor.current != null && UnityEngine.InputSystem.AmbientTemperatureSensor.current.enabled)
         {
             str += "AmbientTemperatureSensor on\n";
             str += UnityEngine.InputSystem.AmbientTemperatureSensor.current.ambientTemperature.ReadValue().ToString() + "\n";
         }
         if (UnityEngine.InputSystem.StepCounter.current != null && UnityEngine.InputSystem.StepCounter.current.enabled)
         {
             str += "StepCounter on\n";
             // The step count is an integer control and prints with no decimal part.
             str += UnityEngine.InputSystem.StepCounter.current.stepCounter.ReadValue().ToString() + "\n";
         }
         
         // Assigned once after the string is complete, so the text changes only once per frame. If
         // no sensor is active, the text becomes empty.
         uiText.text = str;
     }
 }
