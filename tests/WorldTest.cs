/*
 * Gives each test a clean world: the constructor resets UnityHost and points PlayerPrefs at a
 * fresh temp file, and Dispose resets again and deletes that file; the static helpers set or read
 * fields by reflection, create components, step frames and search the log.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

// Each test starts from a reset stand-in world with its own PlayerPrefs file.
public abstract class WorldTest : IDisposable
{
    /// <summary>
    /// The "N" format gives the Guid as digits with no dashes, so every test instance gets its own
    /// file.
    /// </summary>
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

    protected WorldTest()
    {
        UnityHost.Reset();
        UnityHost.SetPlayerPrefsFile(prefsFile);
    }

    public virtual void Dispose()
    {
        UnityHost.Reset();
        File.Delete(prefsFile);
    }

    // Sets a serialized (possibly private) field, as the scene file would.
    protected static void Set(object target, string field, object value)
    {
        Field(target.GetType(), field).SetValue(target, value);
    }

    protected static T Get<T>(object target, string field)
    {
        return (T)Field(target.GetType(), field).GetValue(target);
    }

    static FieldInfo Field(Type type, string name)
    {
        // Walks up the base types because GetField does not return private fields declared on a
        // base class.
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
            {
                return f;
            }
        }
        throw new ArgumentException(type.Name + " has no field " + name);
    }

    protected static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            // Passing false keeps the new object's local transform as created rather than
            // preserving its world position.
            go.transform.SetParent(parent, false);
        }
        return go.AddComponent<T>();
    }

    protected static void Frames(int n, float dt = 1f / 60f)
    {
        for (int i = 0; i < n; i++)
        {
            UnityHost.Step(dt);
        }
    }

    protected static bool Logged(string text)
    {
        // Holds the Logs lock for the search, so it cannot run while other code holding that lock
        // changes the list.
        lock (UnityHost.Logs)
        {
            return UnityHost.Logs.Exists(l => l.Contains(text));
        }
    }
}
