// Stand-in for FMOD for Unity (FMODUnity): one-shot events are kept and logged, no sound is made.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        public static readonly List<string> Played = new List<string>();

        public static void PlayOneShot(string path, Vector3 position = default(Vector3))
        {
            Played.Add(path);
            Debug.Log("FMOD PlayOneShot " + path);
        }

        internal static void HostReset()
        {
            Played.Clear();
        }
    }
}
