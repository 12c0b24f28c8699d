using UnityEngine;

/// <summary>
/// Calls PlayerEndGame once, on the first frame a "player" entity collides at this entity's own
/// position.
/// </summary>
public class EndGame : MonoBehaviour
{
    private DPEntity dpe;
    private bool terminou = false;
    // Start is called before the first frame update
    void Start()
    {
        dpe = GetComponent<DPEntity>();
    }

    // Update is called once per frame
    void Update()
    {
        if(terminou)
        {
            return;
        }
        var obj = dpe.Collide("player", dpe.x, dpe.y);
        if(obj != null)
        {
            // The latch is set before the PlayerStateMachine check, so a colliding object without
            // one also stops all further checks.
            terminou = true;
            var psm = obj.GetComponent<PlayerStateMachine>();
            if (psm != null) 
            {
                psm.PlayerEndGame();
            }
        }
    }
}
