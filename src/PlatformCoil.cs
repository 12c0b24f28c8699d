using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Platform coil script , controls the squash effect when the player lands on a platform with a coil
/// </summary>
public class PlatformCoil : MonoBehaviour
{
    public int CoilSpeed = 10;
    public delegate void PlatfromCoilEvent();

    public event PlatfromCoilEvent OnCoilActivate;

    /// <summary>
    /// Subscribers are notified before the squash starts, on every stomp.
    /// </summary>
    public void ActivateStomp()
    {
        if (OnCoilActivate != null)
            OnCoilActivate();

        StartCoroutine(Squash());
    }

    IEnumerator Squash()
    {
        float time = 0f;
        float timeMax = 0.1f;

        // Runs for about 0.1 s, scaling both axes between 1 and 1.5 by a bounce curve, then snaps
        // back to 1.
        while (time <= timeMax)
        {
            float amount = time / timeMax;
            float scale = Mathf.Lerp(1f, 1.5f, Tools.Bounce(amount));

            transform.localScale = new Vector3(scale, scale, 1);

            time += Time.deltaTime;

            yield return null;
        }

        transform.localScale = new Vector3(1, 1, 1);
    }
}
