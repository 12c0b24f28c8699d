// Stand-in for UnityOSC (OSC, OscMessage, OscMessageHandler): an OSC receiver component that hands on to OscJack's UDP server.
using System;
using System.Collections.Generic;
using System.Reflection;
using OscJack;
using UnityEngine;

public delegate void OscMessageHandler(OscMessage message);

public class OscMessage
{
    public string address;
    public List<object> values = new List<object>();

    public float GetFloat(int index)
    {
        object v = values[index];
        if (v is float)
        {
            return (float)v;
        }
        if (v is int)
        {
            return (int)v;
        }
        Debug.Log("OscMessage: argument " + index + " of " + address + " is not a number");
        return 0f;
    }
}

public class OSC : MonoBehaviour
{
    static readonly FieldInfo typeTags = typeof(OscDataHandle).GetField("_typeTags", BindingFlags.NonPublic | BindingFlags.Instance);

    public int inPort = 6969;

    readonly Dictionary<string, OscMessageHandler> handlers = new Dictionary<string, OscMessageHandler>();
    OscServer server;

    void OnEnable()
    {
        if (server != null)
        {
            return;
        }
        try
        {
            server = new OscServer(inPort);
            server.MessageDispatcher.AddCallback(string.Empty, Receive);
        }
        catch (Exception e)
        {
            Debug.LogError("OSC: cannot listen on port " + inPort + ": " + e.Message);
        }
    }

    void OnDisable()
    {
        if (server != null)
        {
            server.Dispose();
            server = null;
        }
    }

    void OnDestroy()
    {
        OnDisable();
    }

    public void SetAddressHandler(string key, OscMessageHandler ah)
    {
        lock (handlers)
        {
            handlers[key] = ah;
        }
    }

    // Runs on the server's thread: the arguments are copied out of the shared receive buffer.
    void Receive(string address, OscDataHandle data)
    {
        OscMessageHandler handler;
        lock (handlers)
        {
            if (!handlers.TryGetValue(address, out handler))
            {
                return;
            }
        }
        OscMessage msg = new OscMessage { address = address };
        List<char> tags = (List<char>)typeTags.GetValue(data);
        for (int i = 0; i < tags.Count; i++)
        {
            if (tags[i] == 'f')
            {
                msg.values.Add(data.GetElementAsFloat(i));
            }
            else if (tags[i] == 'i')
            {
                msg.values.Add(data.GetElementAsInt(i));
            }
            else
            {
                msg.values.Add(data.GetElementAsString(i));
            }
        }
        try
        {
            // The handler is called on the receiving thread; UnityOSC instead queues messages and
            // calls the handlers from Update on the main thread.
            handler(msg);
        }
        catch (Exception e)
        {
            Debug.LogError("OSC: handler of " + address + " failed: " + e);
        }
    }
}
