/*
 * Reads the phone's Input System sensors, shows their values in a text element every frame, and
 * streams chosen ones as OSC messages to an address and port entered in the UI. Awake caches the
 * connect button's label, and OnEnable fills the fields and toggles from PlayerPrefs. Start then
 * wires the button and input listeners, enables each present sensor at the saved rate and starts
 * the SendValues coroutine. That coroutine sends only while oscClient is non-null and reports
 * connected, and it paces itself from the refreshRate field, which the rate input listener
 * rewrites. OnDisable saves the UI state back and OnDestroy disposes the client and disables the
 * sensors.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using OscJack;
using UnityEngine.InputSystem;
using Gyroscope = UnityEngine.InputSystem.Gyroscope;


/// <summary>
/// Every serialized reference must be assigned in the Inspector, because Awake, OnEnable and Start
/// dereference them without null checks.
/// </summary>
public class BriverenOSCTest : MonoBehaviour
{
    [SerializeField] private Text uiText;
    [SerializeField] private Button TogglePanel;
    [SerializeField] private CanvasGroup cgPanel;

    [SerializeField] private Button BtnConnect;
    [SerializeField] private InputField InputAddress;
    [SerializeField] private InputField InputPort;
    /// <summary>
    /// Found in Awake as the first Text under BtnConnect; its text switches between "Connect" and
    /// "Disconnect" to follow whether oscClient is set.
    /// </summary>
    Text btnConnectLabel;
    [SerializeField] private InputField InputPlayerPrefix;
    [SerializeField] private Toggle ToggleGyroscope;
    [SerializeField] private Toggle ToggleAccelerometer;
    [SerializeField] private Toggle ToggleGravitySensor;
    [SerializeField] private Toggle ToggleAttitudeSensor;
    [SerializeField] private Toggle ToggleLinearAccelerationSensor;
    [SerializeField] private Toggle ToggleMagneticFieldSensor;
    [SerializeField] private Toggle ToggleLightSensor;
    [SerializeField] private Toggle TogglePressureSensor;
    [SerializeField] private Toggle ToggleProximitySensor;
    [SerializeField] private Toggle ToggleHumiditySensor;
    [SerializeField] private Toggle ToggleAmbientTemperatureSensor;
    [SerializeField] private Toggle ToggleStepCounter;
    [SerializeField] private InputField InputRefreshRate;

    /// <summary>
    /// Rate parsed from PlayerPrefs in Start and applied once, to each sensor as it is enabled.
    /// </summary>
    int startRefreshRate = 30;
    /// <summary>
    /// Current rate, rewritten by the InputRefreshRate listener and read by SendValues on every
    /// pass to size its wait.
    /// </summary>
    int refreshRate = 30;

    /// <summary>
    /// Fallback whenever parsing fails, both for the stored rate and for typed input; with the
    /// default, an empty field or "abc" gives 30.
    /// </summary>
    [SerializeField] int DefaultRefreshRate = 30;

    /// <summary>
    /// Null means disconnected; only the connect button creates or clears it, and OnDestroy
    /// disposes it.
    /// </summary>
    private OscClient oscClient = null;

    void Awake()
    {
        // Awake runs before OnEnable, which writes btnConnectLabel.text, so the lookup has to
        // happen here rather than in Start.
        btnConnectLabel = BtnConnect.GetComponentInChildren<Text>();
    }

    void Start()
    {
        // Clears listeners added at runtime so a click runs this handler once, not once per
        // earlier registration.
        TogglePanel.onClick.RemoveAllListeners();
        TogglePanel.onClick.AddListener(() => {
            // Hides the panel by flipping interactable and tying alpha to it, so it stays in the
            // layout but is invisible and ignores input.
            cgPanel.interactable = ! cgPanel.interactable;
            cgPanel.alpha = (cgPanel.interactable) ? 1f : 0f;
        });

        BtnConnect.onClick.RemoveAllListeners();
        // Acts as a toggle: without a client it parses the port and connects, otherwise it
        // disposes the client and resets the label.
        BtnConnect.onClick.AddListener(() => {
            if (oscClient == null) {
                int port = 9000;
                // Only a whole number gets past here, for example "8001" becomes 8001; text such
                // as "80a1" takes the else branch.
                if (int.TryParse(InputPort.text, out port)) {
                    try {
                        Debug.Log(String.Format("Connecting to {0}:{1}", InputAddress.text, InputPort.text));
                        oscClient = new OscClient(InputAddress.text, port);
                        if (oscClient != null) {
                            btnConnectLabel.text = "Disconnect";
                        }
                    } catch (Exception e) {
                        Debug.Log(String.Format("Error connection to {0}:{1}", InputAddress.text, InputPort.text));
                        oscClient?.Dispose();
                        oscClient = null;
                        btnConnectLabel.text = "Connect";
                    }
                } else {
                    // Overwriting the field means the next click fails to parse again until a
                    // number is typed back in, and OnDisable would save this text as the port.
                    InputPort.text = "Invalid Port";
                    return;
                }
            } else {
                // Clearing the field makes SendValues skip sending from its next pass onward.
                oscClient?.Dispose();
                oscClient = null;
                btnConnectLabel.text = "Connect";
                return;
            }

        });

        // The rate is stored as text under the same key OnEnable loads into InputRefreshRate; a
        // stored non-number falls back to DefaultRefreshRate.
        if (! Int32.TryParse(PlayerPrefs.GetString("VAL_RefreshRate", "30"), out startRefreshRate)) {
            startRefreshRate = DefaultRefreshRate;
        }
        refreshRate = startRefreshRate;

        // Each block touches a sensor only if the device has one (current is non-null), enables it
        // so it reports values, and sets its sampling frequency in hertz.
        if (Gyroscope.current != null) {
            InputSystem.EnableDevice(Gyroscope.current);
            Gyroscope.current.samplingFrequency = startRefreshRate;
        }
        if (Accelerometer.current != null) {
            InputSystem.EnableDevice(Accelerometer.current);
            Accelerometer.current.samplingFrequency = startRefreshRate;
        }
        if (GravitySensor.current != null) {
            InputSystem.EnableDevice(GravitySensor.current);
            GravitySensor.current.samplingFrequency = startRefreshRate;
        }
        if (AttitudeSensor.current != null) {
            InputSystem.EnableDevice(AttitudeSensor.current);
            AttitudeSensor.current.samplingFrequency = startRefreshRate;
        }
        if (LinearAccelerationSensor.current != null) {
            InputSystem.EnableDevice(LinearAccelerationSensor.current);
            LinearAccelerationSensor.current.samplingFrequency = startRefreshRate;
        }
        if (MagneticFieldSensor.current != null) {
            InputSystem.EnableDevice(MagneticFieldSensor.current);
            MagneticFieldSensor.current.samplingFrequency = startRefreshRate;
        }
        if (LightSensor.current != null) {
            InputSystem.EnableDevice(LightSensor.current);
            LightSensor.current.samplingFrequency = startRefreshRate;
        }
        if (PressureSensor.current != null) {
            InputSystem.EnableDevice(PressureSensor.current);
            PressureSensor.current.samplingFrequency = startRefreshRate;
        }
        if (ProximitySensor.current != null) {
            InputSystem.EnableDevice(ProximitySensor.current);
            ProximitySensor.current.samplingFrequency = startRefreshRate;
        }
        if (HumiditySensor.current != null) {
            InputSystem.EnableDevice(HumiditySensor.current);
            HumiditySensor.current.samplingFrequency = startRefreshRate;
        }
        if (AmbientTemperatureSensor.current != null) {
            InputSystem.EnableDevice(AmbientTemperatureSensor.current);
            AmbientTemperatureSensor.current.samplingFrequency = startRefreshRate;
        }
        if (StepCounter.current != null) {
            InputSystem.EnableDevice(StepCounter.current);
            StepCounter.current.samplingFrequency = startRefreshRate;
        }

        InputRefreshRate.onValueChanged.RemoveAllListeners();
        // Fires on every edit, so typing "120" sets the rate to 1, then 12, then 120, and clearing
        // the field sets DefaultRefreshRate; it retunes present sensors but enables none.
        InputRefreshRate.onValueChanged.AddListener(x => {
            Debug.Log("Updating refresh rate to " + x);
            if (! Int32.TryParse(x, out refreshRate)) {
                refreshRate = DefaultRefreshRate;
            }
            if (Gyroscope.current != null) {
                Gyroscope.current.samplingFrequency = refreshRate;
            }
            if (Accelerometer.current != null) {
                Accelerometer.current.samplingFrequency = refreshRate;
            }
            if (GravitySensor.current != null) {
                GravitySensor.current.samplingFrequency = refreshRate;
            }
            if (AttitudeSensor.current != null) {
                AttitudeSensor.current.samplingFrequency = refreshRate;
            }
            if (LinearAccelerationSensor.current != null) {
                LinearAccelerationSensor.current.samplingFrequency = refreshRate;
            }
            if (MagneticFieldSensor.current != null) {
                MagneticFieldSensor.current.samplingFrequency = refreshRate;
            }
            if (LightSensor.current != null) {
                LightSensor.current.samplingFrequency = refreshRate;
            }
            if (PressureSensor.current != null) {
                PressureSensor.current.samplingFrequency = refreshRate;
            }
            if (ProximitySensor.current != null) {
                ProximitySensor.current.samplingFrequency = refreshRate;
            }
            if (HumiditySensor.current != null) {
                HumiditySensor.current.samplingFrequency = refreshRate;
            }
            if (AmbientTemperatureSensor.current != null) {
                AmbientTemperatureSensor.current.samplingFrequency = refreshRate;
            }
            if (StepCounter.current != null) {
                StepCounter.current.samplingFrequency = refreshRate;
            }
        });



        // Started last, after refreshRate holds the loaded value, so the first wait already uses
        // it.
        StartCoroutine(SendValues());
    }

    /// <summary>
    /// Disposes any client and disables each present sensor, undoing the enables made in Start.
    /// </summary>
    void OnDestroy()
    {
        oscClient?.Dispose();
        if (Gyroscope.current != null) {
            InputSystem.DisableDevice(Gyroscope.current);
        }
        if (Accelerometer.current != null) {
            InputSystem.DisableDevice(Accelerometer.current);
        }
        if (GravitySensor.current != null) {
            InputSystem.DisableDevice(GravitySensor.current);
        }
        if (AttitudeSensor.current != null) {
            InputSystem.DisableDevice(AttitudeSensor.current);
        }
        if (LinearAccelerationSensor.current != null) {
            InputSystem.DisableDevice(LinearAccelerationSensor.current);
        }
        if (MagneticFieldSensor.current != null) {
            InputSystem.DisableDevice(MagneticFieldSensor.current);
        }
        if (LightSensor.current != null) {
            InputSystem.DisableDevice(LightSensor.current);
        }
        if (PressureSensor.current != null) {
            InputSystem.DisableDevice(PressureSensor.current);
        }
        if (ProximitySensor.current != null) {
            InputSystem.DisableDevice(ProximitySensor.current);
        }    
        if (HumiditySensor.current != null) {
            InputSystem.DisableDevice(HumiditySensor.current);
        }
        if (AmbientTemperatureSensor.current != null) {
            InputSystem.DisableDevice(AmbientTemperatureSensor.current);
        }
        if (StepCounter.current != null) {
            InputSystem.DisableDevice(StepCounter.current);
        }
    }

    void OnEnable()
    {
        InputAddress.text = PlayerPrefs.GetString("VAL_ADDRESS", "255.255.255.255");
        InputPort.text = PlayerPrefs.GetString("VAL_PORT", "8001");

        InputPlayerPrefix.text = PlayerPrefs.GetString("VAL_PlayerPrefix", "P1");
        InputRefreshRate.text = PlayerPrefs.GetString("VAL_RefreshRate", "30");

        ToggleGyroscope.isOn = (PlayerPrefs.GetInt("VAL_ToggleGyroscope", 1) == 1);
        ToggleAccelerometer.isOn = (PlayerPrefs.GetInt("VAL_ToggleAccelerometer", 1) == 1);
        ToggleGravitySensor.isOn = (PlayerPrefs.GetInt("VAL_ToggleGravitySensor", 1) == 1);
        ToggleAttitudeSensor.isOn = (PlayerPrefs.GetInt("VAL_ToggleAttitudeSensor", 1) == 1);
        ToggleLinearAccelerationSensor.isOn = (PlayerPrefs.GetInt("VAL_ToggleLinearAccelerationSensor", 1) == 1);
        ToggleMagneticFieldSensor.isOn = (PlayerPrefs.GetInt("VAL_ToggleMagneticFieldSensor", 1) == 1);
        ToggleLightSensor.isOn = (PlayerPrefs.GetInt("VAL_ToggleLightSensor", 1) == 1);
        TogglePressureSensor.isOn = (PlayerPrefs.GetInt("VAL_TogglePressureSensor", 1) == 1);
        ToggleProximitySensor.isOn = (PlayerPrefs.GetInt("VAL_ToggleProximitySensor", 1) == 1);
        ToggleHumiditySensor.isOn = (PlayerPrefs.GetInt("VAL_ToggleHumiditySensor", 1) == 1);
        ToggleAmbientTemperatureSensor.isOn = (PlayerPrefs.GetInt("VAL_ToggleAmbientTemperatureSensor", 1) == 1);
        ToggleStepCounter.isOn = (PlayerPrefs.GetInt("VAL_ToggleStepCounter", 1) == 1);

        // OnEnable can run again after a disable while oscClient is kept, so the label is set from
        // the client's actual state rather than assumed.
        if (oscClient == null || ! oscClient.IsConnected()) {
            btnConnectLabel.text = "Connect";
        } else {
            btnConnectLabel.text = "Disconnect";
        }
    }

    /// <summary>
    /// Stores the raw field text, so an invalid port or rate is saved as typed and is parsed or
    /// rejected again on the next run; Save writes PlayerPrefs to storage.
    /// </summary>
    void OnDisable()
    {
        PlayerPrefs.SetString("VAL_ADDRESS", InputAddress.text);
        PlayerPrefs.SetString("VAL_PORT", InputPort.text);
        PlayerPrefs.SetString("VAL_PlayerPrefix", InputPlayerPrefix.text);

        PlayerPrefs.SetString("VAL_RefreshRate", InputRefreshRate.text);

        PlayerPrefs.SetInt("VAL_ToggleGyroscope", ToggleGyroscope.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleAccelerometer", ToggleAccelerometer.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleGravitySensor", ToggleGravitySensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleAttitudeSensor", ToggleAttitudeSensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleLinearAccelerationSensor", ToggleLinearAccelerationSensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleMagneticFieldSensor", ToggleMagneticFieldSensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleLightSensor", ToggleLightSensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_TogglePressureSensor", TogglePressureSensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleProximitySensor", ToggleProximitySensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleHumiditySensor", ToggleHumiditySensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleAmbientTemperatureSensor", ToggleAmbientTemperatureSensor.isOn ? 1 : 0);
        PlayerPrefs.SetInt("VAL_ToggleStepCounter", ToggleStepCounter.isOn ? 1 : 0);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Rebuilds the readout every frame, separately from the send rate set by refreshRate.
    /// </summary>
    void Update()
    {
        UpdateText();
    }

    /// <summary>
    /// Lists every present, enabled sensor with its current value, one label line and one value
    /// line each; the UI toggles are not checked, so a sensor shows here even when it is not being
    /// sent.
    /// </summary>
    void UpdateText()
    {
        string txt = "";

        if (Gyroscope.current != null && Gyroscope.current.enabled) {
            txt += "Gyroscope on\n";
            txt += Gyroscope.current.angularVelocity.ReadValue().ToString() + "\n";
        }

        if (Accelerometer.current != null && Accelerometer.current.enabled) {
            txt += "Accelerometer on\n";
            txt += Accelerometer.current.acceleration.ReadValue().ToString() + "\n";
        }

        if (GravitySensor.current != null && GravitySensor.current.enabled) {
            txt += "GravitySensor on\n";
            txt += GravitySensor.current.gravity.ReadValue().ToString() + "\n";
        }

        if (AttitudeSensor.current != null && AttitudeSensor.current.enabled) {
            txt += "AttitudeSensor on\n";
            // The attitude quaternion is shown as Euler angles in degrees, matching what
            // SendValues sends.
            txt += AttitudeSensor.current.attitude.ReadValue().eulerAngles.ToString() + "\n";
        }

        if (LinearAccelerationSensor.current != null && LinearAccelerationSensor.current.enabled) {
            txt += "LinearAccelerationSensor on\n";
            txt += LinearAccelerationSensor.current.acceleration.ReadValue().ToString() + "\n";
        }

        if (MagneticFieldSensor.current != null && MagneticFieldSensor.current.enabled) {
            txt += "MagneticFieldSensor on\n";
            txt += MagneticFieldSensor.current.magneticField.ReadValue().ToString() + "\n";
        }

        if (LightSensor.current != null && LightSensor.current.enabled) {
            txt += "LightSensor on\n";
            txt += LightSensor.current.lightLevel.ReadValue().ToString() + "\n";
        }

        if (PressureSensor.current != null && PressureSensor.current.enabled) {
            txt += "PressureSensor on\n";
            txt += PressureSensor.current.atmosphericPressure.ReadValue().ToString() + "\n";
        }

        if (ProximitySensor.current != null && ProximitySensor.current.enabled) {
            txt += "ProximitySensor on\n";
            txt += ProximitySensor.current.distance.ReadValue().ToString() + "\n";
        }

        if (HumiditySensor.current != null && HumiditySensor.current.enabled) {
            txt += "HumiditySensor on\n";
            txt += HumiditySensor.current.relativeHumidity.ReadValue().ToString() + "\n";
        }

        if (AmbientTemperatureSensor.current != null && AmbientTemperatureSensor.current.enabled) {
            txt += "AmbientTemperatureSensor on\n";
            txt += AmbientTemperatureSensor.current.ambientTemperature.ReadValue().ToString() + "\n";
        }

        if (StepCounter.current != null && StepCounter.current.enabled) {
            txt += "StepCounter on\n";
            txt += StepCounter.current.stepCounter.ReadValue().ToString() + "\n";
        }

        uiText.text = txt;
    }

    /// <summary>
    /// Loops for the object's lifetime; each pass sends one message per sensor that is present,
    /// enabled and ticked, addressed as "/" + prefix + "_" + sensor name. With prefix "P1" the
    /// gyroscope goes to "/P1_Gyroscope" with three floats x, y, z; vector sensors send three
    /// floats and scalar sensors one.
    /// </summary>
    IEnumerator SendValues()
    {
        while (true) {
            if (oscClient != null && oscClient.IsConnected()) {

                // Read once per pass so all messages in a pass share one prefix; an empty field
                // gives addresses like "/_Gyroscope".
                string prefix = InputPlayerPrefix.text;
                if (Gyroscope.current != null && Gyroscope.current.enabled && ToggleGyroscope.isOn) {
                    Vector3 val = Gyroscope.current.angularVelocity.ReadValue();
                    oscClient.Send(String.Format("/{0}_Gyroscope", prefix), val.x, val.y, val.z);
                }

                if (Accelerometer.current != null && Accelerometer.current.enabled && ToggleAccelerometer.isOn) {
                    Vector3 val = Accelerometer.current.acceleration.ReadValue();
                    oscClient.Send(String.Format("/{0}_Accelerometer", prefix), val.x, val.y, val.z);
                }

                if (GravitySensor.current != null && GravitySensor.current.enabled && ToggleGravitySensor.isOn) {
                    Vector3 val = GravitySensor.current.gravity.ReadValue();
                    oscClient.Send(String.Format("/{0}_GravitySensor", prefix), val.x, val.y, val.z);
                }

                if (AttitudeSensor.current != null && AttitudeSensor.current.enabled && ToggleAttitudeSensor.isOn) {
                    // The quaternion is turned into Euler angles, each in Unity's 0 to 360 degree
                    // range, before being sent as x, y, z.
                    Vector3 val = AttitudeSensor.current.attitude.ReadValue().eulerAngles;
                    oscClient.Send(String.Format("/{0}_AttitudeSensor", prefix), val.x, val.y, val.z);
                }

                if (LinearAccelerationSensor.current != null && LinearAccelerationSensor.current.enabled && ToggleLinearAccelerationSensor.isOn) {
                    Vector3 val = LinearAccelerationSensor.current.acceleration.ReadValue();
                    oscClient.Send(String.Format("/{0}_LinearAccelerationSensor", prefix), val.x, val.y, val.z);
                }

                if (MagneticFieldSensor.current != null && MagneticFieldSensor.current.enabled && ToggleMagneticFieldSensor.isOn) {
                    Vector3 val = MagneticFieldSensor.current.magneticField.ReadValue();
                    oscClient.Send(String.Format("/{0}_MagneticFieldSensor", prefix), val.x, val.y, val.z);
                }

                if (LightSensor.current != null && LightSensor.current.enabled && ToggleLightSensor.isOn) {
                    float val = LightSensor.current.lightLevel.ReadValue();
                    oscClient.Send(String.Format("/{0}_LightSensor", prefix), val);
                }

                if (PressureSensor.current != null && PressureSensor.current.enabled && TogglePressureSensor.isOn) {
                    float val = PressureSensor.current.atmosphericPressure.ReadValue();
                    oscClient.Send(String.Format("/{0}_PressureSensor", prefix), val);
                }

                if (ProximitySensor.current != null && ProximitySensor.current.enabled && ToggleProximitySensor.isOn) {
                    float val = ProximitySensor.current.distance.ReadValue();
                    oscClient.Send(String.Format("/{0}_ProximitySensor", prefix), val);
                }

                if (HumiditySensor.current != null && HumiditySensor.current.enabled && ToggleHumiditySensor.isOn) {
                    float val = HumiditySensor.current.relativeHumidity.ReadValue();
                    oscClient.Send(String.Format("/{0}_HumiditySensor", prefix), val);
                }

                if (AmbientTemperatureSensor.current != null && AmbientTemperatureSensor.current.enabled && ToggleAmbientTemperatureSensor.isOn) {
                    float val = AmbientTemperatureSensor.current.ambientTemperature.ReadValue();
                    oscClient.Send(String.Format("/{0}_AmbientTemperatureSensor", prefix), val);
                }

                if (StepCounter.current != null && StepCounter.current.enabled && ToggleStepCounter.isOn) {
                    // The step count is held in a float and sent as a single float argument, like
                    // the other scalar sensors.
                    float val = StepCounter.current.stepCounter.ReadValue();
                    oscClient.Send(String.Format("/{0}_StepCounter", prefix), val);
                }

            }

            // The wait between sends is 1 / refreshRate seconds, so 30 gives about 0.033 s. A rate
            // below 1 waits as 1 would: 1f / 0 is positive infinity and the coroutine would never
            // resume.
            yield return new WaitForSeconds(1f / Mathf.Max(1, refreshRate));
        }
    }
}
