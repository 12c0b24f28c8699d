/*
 * Triggers Cinemachine impulses from the impulse sources found under this object, picked by array
 * index or by GameObject name, optionally with a velocity. Awake fills both the array and the name
 * dictionary and publishes the component through the static Instance, so callers must wait until
 * Awake has run. OnDestroy clears Instance again.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

public class DPCameraShake : MonoBehaviour
{
    /// <summary>
    /// Set by whichever instance ran Awake last and reset to null on destroy, so Instance can be
    /// null.
    /// </summary>
    private static DPCameraShake _instance;
    public static DPCameraShake Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Keys are GameObject names, and Add in Awake throws if two sources share a name.
    /// </summary>
    Dictionary<string, CinemachineImpulseSource> dictImpulseSources = new Dictionary<string, CinemachineImpulseSource>();
    public CinemachineImpulseSource[] impulseSources;
    void Awake()
    {
        _instance = this;
        impulseSources = GetComponentsInChildren<CinemachineImpulseSource>();
        for (int i = 0; i < impulseSources.Length; ++i)
        {
            CinemachineImpulseSource source = impulseSources[i];
            dictImpulseSources.Add(source.gameObject.name, source);
        }
    }
    void OnDestroy()
    {
        _instance = null;
    }
    /// <summary>
    /// An out-of-range index, or any index when no sources exist, only logs an error and generates
    /// no impulse.
    /// </summary>
    public void ShakeCamera(int sourceIndex = 0)
    {
        if (impulseSources.Length == 0 || sourceIndex < 0 || sourceIndex >= impulseSources.Length)
            Debug.LogError(string.Format("Invalid Impulse Source: {0}", sourceIndex));
        else
            impulseSources[sourceIndex].GenerateImpulse();
    }
    /// <summary>
    /// An unknown name logs an error instead of throwing.
    /// </summary>
    public void ShakeCamera(string sourceName)
    {
        if (!dictImpulseSources.ContainsKey(sourceName))
            Debug.LogError(string.Format("Invalid Impulse Source: {0}", sourceName));
        else
            dictImpulseSources[sourceName].GenerateImpulse();
    }
    /// <summary>
    /// Uses the same range check as the index-only overload, and passes velocity on to
    /// GenerateImpulse.
    /// </summary>
    public void ShakeCamera(Vector3 velocity, int sourceIndex = 0)
    {
        if (impulseSources.Length == 0 || sourceIndex < 0 || sourceIndex >= impulseSources.Length)
            Debug.LogError(string.Format("Invalid Impulse Source: {0}", sourceIndex));
        else
            impulseSources[sourceIndex].GenerateImpulse(velocity);
    }
    public void ShakeCamera(Vector3 velocity, string sourceName)
    {
        if (!dictImpulseSources.ContainsKey(sourceName))
            Debug.LogError(string.Format("Invalid Impulse Source: {0}", sourceName));
        else
            dictImpulseSources[sourceName].GenerateImpulse(velocity);
    }

}
