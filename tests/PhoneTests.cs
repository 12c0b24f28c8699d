/*
 * Tests the phone-side sender and sensor readout, with sensors faked by UnityHost.SetSensor before
 * the components wake. App builds BriverenOSCTest inactive, fills every UI reference, then
 * activates it. Tests drive the app through its input fields, toggles and Connect button, and
 * capture what it sends with a loopback UdpClient emptied by Drain. A simulated restart that keeps
 * the PlayerPrefs file checks which settings persist.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class PhoneTests : WorldTest
{
    /// <summary>
    /// One entry per sensor; the app's toggle fields are named "Toggle" plus each entry.
    /// </summary>
    static readonly string[] Sensors = { "Gyroscope", "Accelerometer", "GravitySensor", "AttitudeSensor", "LinearAccelerationSensor",
        "MagneticFieldSensor", "LightSensor", "PressureSensor", "ProximitySensor", "HumiditySensor", "AmbientTemperatureSensor", "StepCounter" };

    static T UI<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        // The RectTransform is added first, so the UI component lands on a rect object.
        go.AddComponent<RectTransform>();
        return go.AddComponent<T>();
    }

    static Button Btn(string name)
    {
        var b = UI<Button>(name);
        // The label child is where Connect and Disconnect appear, read through
        // GetComponentInChildren.
        UI<Text>("Label").transform.SetParent(b.transform, false);
        return b;
    }

    // The phone scene's app object, woken with its fields set.
    static BriverenOSCTest App(out Text screen)
    {
        var go = new GameObject("App");
        // Inactive while the fields are set, so the app's wake code sees them all.
        go.SetActive(false);
        var app = go.AddComponent<BriverenOSCTest>();
        Set(app, "uiText", screen = UI<Text>("Screen"));
        Set(app, "TogglePanel", Btn("Panel"));
        Set(app, "cgPanel", UI<CanvasGroup>("PanelGroup"));
        Set(app, "BtnConnect", Btn("Connect"));
        foreach (var f in new[] { "InputAddress", "InputPort", "InputPlayerPrefix", "InputRefreshRate" }) Set(app, f, UI<InputField>(f));
        foreach (var s in Sensors) Set(app, "Toggle" + s, UI<Toggle>(s));
        go.SetActive(true);
        return app;
    }

    static List<byte[]> Drain(UdpClient rx)
    {
        // 100 ms of real time lets datagrams in flight arrive. Only queued data is then read, so
        // Receive never blocks.
        Thread.Sleep(100);
        var got = new List<byte[]>();
        var ep = new IPEndPoint(IPAddress.Any, 0);
        while (rx.Available > 0) got.Add(rx.Receive(ref ep));
        return got;
    }

    /// <summary>
    /// An OSC packet opens with its address as zero-terminated ASCII; a packet with no zero byte
    /// gives a length of -1 and GetString throws.
    /// </summary>
    static string Address(byte[] p) { return Encoding.ASCII.GetString(p, 0, Array.IndexOf(p, (byte)0)); }

    [Fact]
    public void SenderApp_ShowsReadingsAndSendsToggledSensorsOverOsc()
    {
        // Only Gyroscope and LightSensor exist, so the screen lists those two and no
        // Accelerometer, and 30 is the expected starting rate.
        UnityHost.SetSensor("Gyroscope", 1, 2, 3);
        UnityHost.SetSensor("LightSensor", 5);
        var app = App(out var screen);
        Frames(1);
        Assert.True(UnityEngine.InputSystem.Gyroscope.current.enabled && LightSensor.current.samplingFrequency == 30);
        Assert.Contains("Gyroscope on\n" + new Vector3(1, 2, 3) + "\n", screen.text);
        Assert.Contains("LightSensor on\n5\n", screen.text);
        Assert.DoesNotContain("Accelerometer", screen.text);
        using var rx = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        Get<InputField>(app, "InputAddress").text = "127.0.0.1";
        Get<InputField>(app, "InputPort").text = ((IPEndPoint)rx.Client.LocalEndPoint).Port.ToString();
        Get<InputField>(app, "InputPlayerPrefix").text = "P2";
        Get<Toggle>(app, "ToggleLightSensor").isOn = false;
        var connect = Get<Button>(app, "BtnConnect");
        var label = connect.GetComponentInChildren<Text>();
        connect.onClick.Invoke();
        Assert.Equal("Disconnect", label.text);
        Frames(60);
        var got = Drain(rx);
        // At the starting rate, 60 frames give about 30 packets, all gyroscope because the
        // LightSensor toggle is off.
        var gyro = got.Where(p => Address(p) == "/P2_Gyroscope").ToList();
        Assert.InRange(gyro.Count, 25, 31);
        Assert.Equal(gyro.Count, got.Count);
        // "/P2_Gyroscope" is 13 bytes, 14 with its terminator, padded to 16. ",fff" with its
        // terminator is 5, padded to 8. So the three big-endian floats sit at 24, 28 and 32.
        Assert.Equal(new[] { 1f, 2f, 3f }, new[] { 24, 28, 32 }.Select(i => BinaryPrimitives.ReadSingleBigEndian(gyro[0].AsSpan(i))));
        Get<InputField>(app, "InputRefreshRate").text = "10";   // the typed rate sets sampling and sending
        Assert.Equal(10, UnityEngine.InputSystem.Gyroscope.current.samplingFrequency);
        Frames(60);
        // At rate 10, the same 60 frames give about 10 packets.
        Assert.InRange(Drain(rx).Count, 9, 12);
        connect.onClick.Invoke();
        Assert.Equal("Connect", label.text);
        Frames(10);
        Assert.Empty(Drain(rx));
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void SenderRules_BadPortRefused_SettingsSurviveRestart_SensorsOffOnDestroy()
    {
        UnityHost.SetSensor("Gyroscope", 0, 0, 0);
        var app = App(out _);
        Frames(1);
        InputField address = Get<InputField>(app, "InputAddress"), port = Get<InputField>(app, "InputPort");
        // First-run defaults: broadcast address, port 8001, prefix P1, every sensor toggle on.
        Assert.Equal(("255.255.255.255", "8001", "P1"), (address.text, port.text, Get<InputField>(app, "InputPlayerPrefix").text));
        Assert.True(Sensors.All(s => Get<Toggle>(app, "Toggle" + s).isOn));
        // A port that is not a number is refused: the field text is replaced, the button stays
        // Connect and no OscClient is made.
        port.text = "80x";
        Get<Button>(app, "BtnConnect").onClick.Invoke();
        Assert.Equal("Invalid Port", port.text);
        Assert.Equal("Connect", Get<Button>(app, "BtnConnect").GetComponentInChildren<Text>().text);
        Assert.Null(Get<OscJack.OscClient>(app, "oscClient"));
        address.text = "127.0.0.1";
        Get<InputField>(app, "InputPlayerPrefix").text = "P3";
        Get<Toggle>(app, "ToggleGyroscope").isOn = false;
        Get<InputField>(app, "InputRefreshRate").text = "20";
        UnityEngine.Object.Destroy(app.gameObject);
        Frames(1);
        Assert.False(UnityEngine.InputSystem.Gyroscope.current.enabled);
        // Reset clears the simulated engine, and pointing it back at prefsFile keeps PlayerPrefs.
        // The second App must load rate 20, the address, the "Invalid Port" field text, prefix P3
        // and the toggles.
        UnityHost.Reset();
        UnityHost.SetPlayerPrefsFile(prefsFile);
        UnityHost.SetSensor("Gyroscope", 0, 0, 0);
        app = App(out _);
        Frames(1);
        Assert.Equal(20, UnityEngine.InputSystem.Gyroscope.current.samplingFrequency);
        Assert.Equal(("127.0.0.1", "Invalid Port", "P3"), (Get<InputField>(app, "InputAddress").text, Get<InputField>(app, "InputPort").text, Get<InputField>(app, "InputPlayerPrefix").text));
        Assert.True(!Get<Toggle>(app, "ToggleGyroscope").isOn && Get<Toggle>(app, "ToggleAccelerometer").isOn);
    }

    [Fact]
    public void SensorReadout_EnablesPresentSensorsListsThemAndDisablesOnDisable()
    {
        UnityHost.SetSensor("Gyroscope", 1, 2, 3);
        UnityHost.SetSensor("StepCounter", 42);
        var go = new GameObject("Readout");
        go.SetActive(false);
        var screen = UI<Text>("Screen");
        Set(go.AddComponent<TestSensors>(), "uiText", screen);
        // Activation alone, before any frame, must enable the present sensors at sampling 16; the
        // text is rebuilt each frame in list order, and deactivation turns them off.
        go.SetActive(true);
        var gyro = UnityEngine.InputSystem.Gyroscope.current;
        Assert.True(gyro.enabled && StepCounter.current.enabled && gyro.samplingFrequency == 16);
        Frames(1);
        Assert.Equal("Gyroscope on\n" + new Vector3(1, 2, 3) + "\nStepCounter on\n42\n", screen.text);
        UnityHost.SetSensor("Gyroscope", 4, 5, 6);
        Frames(1);
        Assert.Contains(new Vector3(4, 5, 6).ToString(), screen.text);
        go.SetActive(false);
        Assert.False(gyro.enabled || StepCounter.current.enabled);
    }
}
