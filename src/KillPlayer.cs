using UnityEngine;

/// <summary>
/// Each mole that touches it dies once and starts one blink, however many frames they overlap.
/// </summary>
public class KillPlayer : MonoBehaviour
{

    private DPEntity dpe;

    private PlayerStateMachine ultimaVitima;

    [SerializeField]
    private SpriteRenderer sp;

    [SerializeField]
    Gradient grad;

    // Start is called before the first frame update
    void Start()
    {
        dpe = GetComponent<DPEntity>();
    }

    // Update is called once per frame
    void Update()
    {
        var obj = dpe.Collide("player", dpe.x, dpe.y);
        if (obj != null)
        {
            var psm = obj.GetComponent<PlayerStateMachine>();
            if (psm != null && psm != ultimaVitima) 
            {
                ultimaVitima = psm;
                psm.PlayerMorrer();
                StartCoroutine(blink());
            }
        }
    }

    /// <summary>
    /// Ten steps of 0.1 s alternate white and black, about 1 s in total, then the sprite is left
    /// white. Runs that overlap interleave their colors.
    /// </summary>
    System.Collections.IEnumerator blink()
    {
        var colorWhite = Color.white;
        var colorBlack = Color.black;
        for (int i = 0; i < 10; i++)
        {
            sp.color = (i % 2 == 0) ? colorWhite : colorBlack; 
            yield return new WaitForSeconds(0.1f);
        }

        sp.color = colorWhite;
    }
}
