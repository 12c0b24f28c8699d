/*
 * Shows a broken object that the player repairs by touching it. Start begins an endless red and
 * white blink. Update checks each frame for overlap with an entity of type "player" and, on the
 * first hit, tells its PlayerStateMachine to repair and runs the repair sequence in part. That
 * sequence swaps particles, restores the normal sprite and pops up the sign transform. If a
 * barrier is set, it also fades the barrier out and clears its collision settings.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ObjectToFix : MonoBehaviour
{
    private DPEntity dpe;
    [SerializeField]
    private ParticleSystem psBack;
    [SerializeField]
    private ParticleSystem psFront;
    [SerializeField]
    private Sprite normal;
    [SerializeField]
    private Sprite broken;
    [SerializeField]
    private SpriteRenderer sp;
    [SerializeField]
    private ParticleSystem psWater;
    [SerializeField]
    private Transform placa;
    [SerializeField]
    private ParticleSystem psPlaca;


    [FMODUnity.EventRef]
    public string PlayerSFX;

    // Start is called before the first frame update
    void Start()
    {
        dpe = GetComponent<DPEntity>();
        // The enumerator is kept in a field so part can stop this exact blink coroutine later.
        blinkRedCo = blinkRed();
        StartCoroutine(blinkRedCo);
    }

    private bool consertou = false;

    System.Collections.IEnumerator blinkRedCo;


    // Update is called once per frame
    void Update()
    {

        if(consertou)
        {
            return;
        }

        var obj = dpe.Collide("player", dpe.x, dpe.y);
        if(obj != null)
        {
            // The flag is set before the component check, so the object reacts only to the first
            // colliding player entity, even one without a PlayerStateMachine.
            consertou = true;
            
            Debug.Log("fix");
            var psm = obj.GetComponent<PlayerStateMachine>();
            if (psm != null) 
            {
                psm.PlayerConserta();
                StartCoroutine(part());
            }
        }
    }

    System.Collections.IEnumerator blinkRed()
    {
        int count = 0;
        while (true)
        {
            // The pre-increment makes the first colour red: count goes 1 (red), 2 (white), 3
            // (red), switching every 0.3 seconds.
            sp.color = (++count % 2 == 0) ? Color.white : Color.red;
            yield return new WaitForSeconds(0.3f);
        }
    }

    [SerializeField]
    private Transform barreira;

    /// <summary>
    /// Timeline after the hit: at 0 s the sound plays and the back particles start. At 1 s the
    /// normal sprite and white colour return, the water stops and the front particles start. At 3 s
    /// all repair particles stop, the sign particles start and the sign scales to Y = 1 over 0.3 s.
    /// </summary>
    System.Collections.IEnumerator part()
    {

        FMODUnity.RuntimeManager.PlayOneShot(PlayerSFX);
        var backEmission = psBack.emission;
        var frontEmission = psFront.emission;
        backEmission.enabled = true;
        frontEmission.enabled = false;

        yield return new WaitForSeconds(1);

        sp.sprite = normal;
        StopCoroutine(blinkRedCo);
        sp.color = Color.white;

        var waterEmission = psWater.emission;
        waterEmission.enabled = false;

        frontEmission.enabled = true;

        yield return new WaitForSeconds(2);

        backEmission.enabled = false;
        frontEmission.enabled = false;

        var placaEmission = psPlaca.emission;
        placaEmission.enabled = true;

        placa.DOScaleY(1, 0.3f).SetEase(Ease.OutBounce).OnComplete(() => 
        {
            Debug.Log("ss");
        });

        if (barreira != null) 
        {
            StartCoroutine(hideBarreira());
        }
    }

    System.Collections.IEnumerator hideBarreira()
    {
        var barreiraEntity = barreira.GetComponent<DPEntity>();
        var barreiraSprite = barreira.GetComponent<SpriteRenderer>();

        var particlesEmission = barreira.transform.Find("Particles").GetComponent<ParticleSystem>().emission;
        particlesEmission.enabled = false;
        // The type string and collidable flag are cleared at once, well before the sprite's
        // 3-second fade to alpha 0 finishes.
        barreiraEntity.type = "";
        barreiraEntity.collidable = false;

        barreiraSprite.DOColor(new Color(1, 1, 1, 0), 3).OnComplete(()=>{ });

        yield return null;
    }


    
}
