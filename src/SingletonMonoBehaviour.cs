using UnityEngine;

/// <summary>
/// Instance is the last one that woke; when there is none it finds one in the scene or creates
/// one on a new object.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    instance = new GameObject("_" + typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }

    protected bool _DontDestroyOnLoad = true;

    protected virtual void Awake()
    {
        instance = (T)this;
        if (_DontDestroyOnLoad)
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
