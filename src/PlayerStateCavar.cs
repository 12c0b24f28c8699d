/*
 * Digging state: locks input, then after one frame probes downward under cavarDetecttor for the
 * first spot clear of level and one-way platform collisions within 48 units. If one is found, it
 * plays the dig animation and sound and lowers the player one unit every 0.01 seconds by that
 * depth plus the detector's height. Otherwise it faces east, plays a refusal animation for half a
 * second and restores the previous facing. Both paths end by switching to locomotion with rightNow
 * set, which unlocks control.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class PlayerStateCavar : PlayerState
{
    private PlayerStateMachine player;

    private string[] collisionTypesSolidPlusOneWay = new string[2]
    {
    "level",
    "OneWayPlatform",
    };

    public override void EnterState(PlayerStateMachine player)
    {
        Debug.Log("State PlayerStateCavar");

        this.player = player;

        this.player.PlatformController.TravaControle(true);

        player.StartCoroutine(cavar());
    }

    IEnumerator cavar()
    {
        Debug.Log("cavar");

        yield return null;

        DPEntity detector = player.cavarDetecttor;

        int rayDist = 48;

        bool foundSpot = false;
        int dist = 0;
        // i = 0 tests the detector's own position, so when that spot is already clear dist stays
        // 0.
        for (int i = 0; i < rayDist; i++)
        {
            DPEntity c = detector.CollideTypes(collisionTypesSolidPlusOneWay, detector.transform.position.x, detector.transform.position.y - i);
            if (c == null)
            {
                Debug.Log("Achou vazio!");
                dist = i;
                foundSpot = true;
                break;
            }
        }


        if (foundSpot)
        {
            // Example: a clear spot at i = 5 under a detector 16 high gives 21 one-unit steps.
            int moveDist = (dist) + detector.height;

            Debug.Log("PODE CAVAR! " + moveDist);

            player.Animator.Play("Cavando");

            FMODUnity.RuntimeManager.PlayOneShot("event:/cavar");

            // Each wait lasts at least one frame, so the descent takes at least moveDist frames
            // even though each wait is only 0.01 seconds.
            for (int i = 1; i <= Mathf.Abs(moveDist); i++)
            {
                player.transform.position = new Vector3(player.transform.position.x, player.transform.position.y - 1, player.transform.position.z);
                yield return new WaitForSeconds(0.01f);
            }

            player.ChangeState(new PlayerStateLocomotion(true));

        }
        else
        {
            Debug.Log("NÃO PODE CAVAR!");

            // Saved so the facing can be put back once the refusal animation ends.
            int facingDir = player.PlatformController.FACING_DIR;

            player.PlatformController.FACING_DIR = PlatformController.FACING_EAST;

            player.Animator.Play("NaoCava");

            yield return new WaitForSeconds(0.5f);

            player.PlatformController.FACING_DIR = facingDir;

            player.ChangeState(new PlayerStateLocomotion(true));

        }

    }

    public override void ExitState()
    {
    }




}
