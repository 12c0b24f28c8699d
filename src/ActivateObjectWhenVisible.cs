/*
 * Exposes in IsAlive whether Unity currently reports this object's renderer as visible to a
 * camera.
 */
using UnityEngine;

public class ActivateObjectWhenVisible : MonoBehaviour
{
    public bool IsAlive = true;

    private void Start()
    {
        
    }

    private void OnBecameVisible()
    {
        IsAlive = true;
    }

    private void OnBecameInvisible()
    {
        IsAlive = false;
    }


}
