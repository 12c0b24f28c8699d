/*
 * Runs a platform that, once a player stands on it, waits WaitTime, then hides its sprite and
 * leaves the "OneWayPlatform" type for Respawntime before coming back. Update polls for a player
 * just above, tracks enter and exit, and starts DoCollapse on first contact. The coroutine sets
 * the collapsed flag, which Update reads to stop tracking while the platform is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformCollapsing : MonoBehaviour
{
    public event System.Action OnPlayerEnter;
    public event System.Action OnPlayerExit;
    public event System.Action<float> OnStartCollapsing;
    public event System.Action OnDoCollapse;
    public event System.Action<float> OnStartRespawn;
    public event System.Action OnEndRespawn;

    public float WaitTime = 1f;
    public float Respawntime = 1f;
    private DPEntity dpe;
    private SpriteRenderer sp;

    private void Awake()
    {
        dpe = GetComponent<DPEntity>();
        dpe.type = "OneWayPlatform";

        sp = transform.Find("Sprite").GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Stops any running collapse first, so a new contact restarts the timing instead of two
    /// coroutines sharing the flag and sprite.
    /// </summary>
    void StartCollapse()
    {
        if (doCollapseCo != null)
            StopCoroutine(doCollapseCo);

        doCollapseCo = DoCollapse();
        StartCoroutine(doCollapseCo);
    }

    bool collapsed = false;
    System.Collections.IEnumerator doCollapseCo;

    IEnumerator DoCollapse()
    {
        if (OnStartCollapsing != null)
            OnStartCollapsing(WaitTime);

        yield return new WaitForSeconds(WaitTime);

        collapsed = true;
        sp.enabled = false;
        // Clearing the type takes the platform out of "OneWayPlatform" collision checks until it
        // respawns.
        dpe.type = "";

        if (OnDoCollapse != null)
            OnDoCollapse();

        if (OnStartRespawn != null)
            OnStartRespawn(Respawntime);

        yield return new WaitForSeconds(Respawntime);

        collapsed = false;
        sp.enabled = true;

        dpe.type = "OneWayPlatform";

        if (OnEndRespawn != null)
            OnEndRespawn();

    }

    bool playerEntered = false;

    private void Update()
    {
        if (collapsed)
        {
            if (playerEntered)
            {
                playerEntered = false;
                if (OnPlayerExit != null)
                    OnPlayerExit();
            }
            return;
        }

        // A player one unit above counts as standing on it; one already overlapping at the current
        // position is ignored.
        DPEntity p = dpe.Collide("player", dpe.x, dpe.y + 1);

        if (dpe.Collide("player", dpe.x, dpe.y) != null)
        {
            p = null;
        }

        if (!playerEntered && p != null)
        {
            Debug.Log("player entrou na plataforma");
            if (OnPlayerEnter != null)
                OnPlayerEnter();
            playerEntered = true;
            StartCollapse();
            return;
        }

        if (p == null)
        {
            if (playerEntered)
            {
                Debug.Log("player saiu da plataforma");
                if (OnPlayerExit != null)
                    OnPlayerExit();
            }
            playerEntered = false;
        }
    }
}
