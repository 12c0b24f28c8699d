/*
 * Keeps one hidden, persistent object that loads scenes additively and unloads them by name, each
 * in a coroutine that calls an optional callback at the end. A load raises the start event, waits
 * a frame, then polls the async operation and stores its progress as a 0–100 integer. After that
 * it raises the end event, clears both events and waits another frame before the callback. A
 * reload unloads first and starts the load from the unload's callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;

public class DPLoadScreenAdditive : MonoBehaviour
{
    private static DPLoadScreenAdditive instance;
    public static DPLoadScreenAdditive Instance
    {
        get
        {
            // Created on first access; HideAndDontSave keeps it out of the hierarchy and saved
            // scenes.
            if (instance == null)
            {
                var obj = new GameObject("_DPLoadScreenAdditive");
                    obj.hideFlags = HideFlags.HideAndDontSave;

                instance = obj.AddComponent<DPLoadScreenAdditive>();
                DontDestroyOnLoad(obj);
            }

            return instance;
        }
    }

    public void LoadLevel(string name, System.Action callbackOnEnd = null)
    {
        StartCoroutine(doLoadLevelAdditive(name, callbackOnEnd));
    }
    public void UnloadLevel(string name, System.Action callbackOnEnd)
    {
        StartCoroutine(doUnload(name, callbackOnEnd));
    }
    public void ReloadLevel(string name, System.Action callbackOnEnd)
    {
        UnloadLevel(name, () =>
        {
            LoadLevel(name, callbackOnEnd);
        });
    }
    IEnumerator doUnload(string name, System.Action callbackOnEnd = null)
    {
        var async = SceneManager.UnloadSceneAsync(name);
        while (!async.isDone)
        {

            yield return null;
        }
        if (callbackOnEnd != null)
        {
            callbackOnEnd();
        }
    }

    public int Progress = 0;

    public event System.Action OnStartLoadEventAdditive;
    public event System.Action OnEndLoadEventAdditive;

    private IEnumerator doLoadLevelAdditive(string name, System.Action callbackOnEnd )
    {
        Progress = 0;

        if (OnStartLoadEventAdditive != null)
        {
            OnStartLoadEventAdditive();
        }

        yield return null;

        var async = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        while (!async.isDone)
        {
            // Unity reports progress from 0 to 1, so 0.456 becomes 46.
            Progress = Mathf.RoundToInt(async.progress*100);
            yield return null;
        }

        if (OnEndLoadEventAdditive != null)
        {
            OnEndLoadEventAdditive();
        }
        // Listeners are removed after every load, so they must subscribe again before each
        // LoadLevel call.
        OnStartLoadEventAdditive = null;
        OnEndLoadEventAdditive = null;
        yield return null;
        if (callbackOnEnd != null)
        {
            callbackOnEnd();
        }
    }
}
