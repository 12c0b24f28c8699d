using UnityEngine;
using System.Collections;

/// <summary>
/// Runs the mole's states: the spawn intro and auto-run, digging, repairing, the end of the game
/// and death.
/// </summary>
public class PlayerStateMachine : MonoBehaviour
{
    /// <summary>
    /// Set by the spawner right after the copy is made.
    /// </summary>
    public ToupeiraSpawner spawner;

    /// <summary>
    /// The entity that digging probes the ground with.
    /// </summary>
    public DPEntity cavarDetecttor;

    private IPlayerState currentState;
    private bool morto;

    public PlatformController PlatformController { get; private set; }
    public Animator Animator { get; private set; }
    public SpriteRenderer SpriterRenderer { get; private set; }

    void Awake()
    {
        PlatformController = GetComponent<PlatformController>();
        Animator = GetComponentInChildren<Animator>();

        Transform sprite = transform.Find("Sprite");
        if (sprite != null)
            SpriterRenderer = sprite.GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Start runs the frame after the spawner made the copy, so spawner is already set.
    /// </summary>
    void Start()
    {
        ChangeState(new PlayerStateLocomotion());
    }

    public void ChangeState(IPlayerState state)
    {
        if (currentState != null)
            currentState.ExitState();

        currentState = state;
        currentState.EnterState(this);
    }

    public void PlayerConserta()
    {
        ChangeState(new PlayerStateConserta());
    }

    public void PlayerEndGame()
    {
        ChangeState(new PlayerStateEndGame());
    }

    /// <summary>
    /// Only the first call counts. The mole stops, plays Death, and a second later the spawner starts
    /// the next round and this mole is removed.
    /// </summary>
    public void PlayerMorrer()
    {
        if (morto)
            return;

        morto = true;

        // Stops the coroutines of the current state, so none of them changes state later.
        StopAllCoroutines();

        if (currentState != null)
            currentState.ExitState();
        currentState = null;

        PlatformController.TravaControle(true);
        Animator.Play("Death");

        StartCoroutine(morrerCo());
    }

    IEnumerator morrerCo()
    {
        yield return new WaitForSeconds(1);

        if (spawner != null)
            spawner.NextRound();

        Destroy(gameObject);
    }
}
