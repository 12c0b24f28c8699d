using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Loads a scene in single mode with its activation held back until ActivateScene.
/// </summary>
public class DPLoadScreen : SingletonMonoBehaviour<DPLoadScreen>
{
    /// <summary>
    /// 0 to 100; reaches 100 when the scene is ready to be activated.
    /// </summary>
    public int Progress = 0;

    public event Action<bool> OnStartedLoading;
    public event Action OnFinishedLoading;

    private AsyncOperation operation;

    public void LoadLevel(string name, bool manualActivation = false)
    {
        StartCoroutine(doLoadLevel(name, manualActivation));
    }

    public void ActivateScene()
    {
        if (operation == null)
            return;

        // The listeners belong to the scene being left; the next scene's ones subscribe again.
        OnStartedLoading = null;
        OnFinishedLoading = null;

        operation.allowSceneActivation = true;
    }

    private IEnumerator doLoadLevel(string name, bool manualActivation)
    {
        Progress = 0;

        var async = SceneManager.LoadSceneAsync(name, LoadSceneMode.Single);
        async.allowSceneActivation = false;
        operation = async;

        if (OnStartedLoading != null)
        {
            OnStartedLoading(manualActivation);
        }

        // With activation held, the progress stops at 0.9 once the scene is loaded.
        while (async.progress < 0.9f)
        {
            Progress = Mathf.RoundToInt(async.progress / 0.9f * 100);
            yield return null;
        }

        Progress = 100;

        if (OnFinishedLoading != null)
        {
            OnFinishedLoading();
        }

        while (!async.isDone)
        {
            yield return null;
        }

        if (operation == async)
            operation = null;
    }
}
