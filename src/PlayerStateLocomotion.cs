/*
 * Main running state, steered by phone motion sensors. On entry it subscribes to jump and landing
 * events, finds the sprite trail, zeroes horizontal input and locks control. With rightNow it
 * plays Walk and unlocks at once; otherwise a spawn sequence fades the sprite in from black first.
 * movementLogic then sets constant rightward input and attaches three sensor handlers: gyroscope
 * tilt steers, a downward linear-acceleration spike jumps, and a horizontal shake switches to
 * digging. ExitState is the only place these five subscriptions are removed.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class PlayerStateLocomotion : PlayerState
{
    private PlayerStateMachine player;

    private TrailRenderer trail;

    public PlayerStateLocomotion()
    {

    }

    private bool rightNow = false;

    /// <summary>
    /// rightNow skips the spawn sequence and the 1.5 second wait in movementLogic; the digging and
    /// repair states return here with it set.
    /// </summary>
    public PlayerStateLocomotion(bool rightNow)
    {
        this.rightNow = rightNow;
    }

    public override void EnterState(PlayerStateMachine player)
    {
        Debug.Log("State PlayerStateLocomotion");

        this.player = player;


        // Removed again in ExitState, as the sensor handlers are.
        this.player.PlatformController.OnJumpAction += PlatformController_OnJumpAction;
        this.player.PlatformController.OnHitGround += PlatformController_OnHitGround;

        // Expects a child at Sprite/Trail with a TrailRenderer; Find returns null otherwise and
        // this line throws.
        trail = player.transform.Find("Sprite/Trail").GetComponent<TrailRenderer>();

        //controla o player
        this.player.PlatformController.ExternalInputHorizontal = 0;

        // Locked on both paths, then unlocked either at once or at the end of the spawn sequence.
        player.PlatformController.TravaControle(true);

        if (rightNow)
        {
            player.Animator.Play("Walk");

            this.player.PlatformController.DestravaControle(true);

            player.StartCoroutine(movementLogic());


        }
        else
        {
            player.StartCoroutine(playerspawn());

        }




    }

    /// <summary>
    /// Timeline: black for 1 second, then a 2 second ease-in fade to white while Spawn plays for 1
    /// second and Jump for 0.3 seconds; control unlocks about 2.3 seconds after entry, and movement
    /// input starts 1.5 seconds after that.
    /// </summary>
    IEnumerator playerspawn()
    {
        Debug.Log("spaawn event");

        player.SpriterRenderer.color = Color.black;

        yield return new WaitForSeconds(1);

        player.SpriterRenderer.DOColor(Color.white, 2).SetEase(Ease.InExpo);

        player.Animator.Play("Spawn");

        yield return new WaitForSeconds(1);

        player.Animator.Play("Jump");

        yield return new WaitForSeconds(0.3f);

        player.Animator.Play("Walk");


        this.player.PlatformController.DestravaControle(true);

        player.StartCoroutine(movementLogic());
    }

    private void PlatformController_OnHitGround()
    {
        Debug.Log("Walk anim");

        // onjumped limits the Walk switch and trail reset to the first landing after a jump;
        // further landings without a jump change nothing.
        if (onjumped)
        {
            trail.time = 0;
            player.Animator.Play("Walk");
        }


        onjumped = false;
    }

    private void PlatformController_OnJumpAction()
    {
        Debug.Log("Jump anim");

        if(!onjumped)
        {
            // A 0.5 second trail shows while airborne; a time of 0 on landing removes it.
            trail.time = 0.5f;
            player.Animator.Play("Jump");
        }

        onjumped = true;
    }

    IEnumerator movementLogic()
    {
        if(!rightNow)
            yield return new WaitForSeconds(1.5f);

        Debug.Log("Start movment");

        this.player.PlatformController.ExternalInputHorizontal = 1;

        // Sensor handlers are attached only once movement begins, not on entry.
        DPPhoneInputManager.Instance.OnPhoneInputGyroscope += Instance_OnPhoneInputGyroscope;

        DPPhoneInputManager.Instance.OnPhoneInputLinearAccelerationSensor += Instance_OnPhoneInputLinearAccelerationSensor;

        //mexer no celular para cavar (movimento de tesoura)
        DPPhoneInputManager.Instance.OnPhoneInputAccelerometer +=  DetectShake;


    }

    /// <summary>
    /// Seeded with standard gravity, so the first delta is measured from one g rather than from
    /// zero.
    /// </summary>
    float mAccelCurrent = 9.80665f;
    float mAccelLast = 9.80665f;
    float mAccel;
    float maxshake;

    /// <summary>
    /// Ignores z and feeds the change in horizontal acceleration magnitude into a decaying sum that
    /// keeps 90% of its last value each reading. Example: starting from 0, a jump in magnitude from
    /// 9.8 to 11.5 gives mAccel 1.7, above 1.2, so digging starts if the player is grounded and not
    /// in a sensor jump.
    /// </summary>
    void DetectShake(float x, float y, float z)
    {
        mAccelLast = mAccelCurrent;
        mAccelCurrent = Mathf.Sqrt((x * x + y * y));
        float delta = mAccelCurrent - mAccelLast;
        mAccel = mAccel * 0.9f + delta;
        if (mAccel > 1.2f)
        {
            // jumped also blocks digging while a sensor-triggered jump is under way.
            if (jumped)
                return;

            if (!this.player.PlatformController.OnGround)
                return;

            Debug.Log("Shake: " + mAccel);

            this.player.ChangeState(new PlayerStateCavar());
        }
    }

    DPMotionLPF jumpLPF = new DPMotionLPF(.8f);
    [SerializeField] float jumpThreshold = 0.6f;
    bool jumped;

    /// <summary>
    /// After low-pass filtering, a z reading below -0.6 counts as a jump gesture; for example a
    /// filtered -0.9 jumps and -0.4 does not.
    /// </summary>
    private void Instance_OnPhoneInputLinearAccelerationSensor(float x, float y, float z)
    {
        z = jumpLPF.LowPass(z);

        if (-z > jumpThreshold)
        {
            if (jumped) return;

            if (!this.player.PlatformController.OnGround)
                return;

            jumped = true;

            // jumped stays true until the callback passed to ResetJump runs, so one gesture yields
            // one jump.
            this.player.PlatformController.ExternalJumpUp = 0;
            this.player.PlatformController.ExternalJump = 1;
            this.player.PlatformController.ResetJump(() => jumped = false);
        }

    }

    DPMotionLPF cavarLPFX = new DPMotionLPF(.3f);
    DPMotionLPF cavarLPFY = new DPMotionLPF(.3f);

    DPMotionLPF gyroLPF = new DPMotionLPF(.3f);
    float gyroThreshold = 2f;

    bool onjumped;

    /// <summary>
    /// A filtered z rate beyond 2 in magnitude picks the direction: positive gives -1, negative
    /// gives 1. Smaller rates leave the last direction in place, so the player keeps running the
    /// same way; for example 2.5 turns left and 1.5 changes nothing.
    /// </summary>
    private void Instance_OnPhoneInputGyroscope(float x, float y, float z)
    {
        float gyro = gyroLPF.LowPass(z);

        if (Mathf.Abs(gyro) > gyroThreshold)
        {
            this.player.PlatformController.ExternalInputHorizontal = gyro > 0 ? -1 : 1;
        }

    }

    public override void ExitState()
    {
        DPPhoneInputManager.Instance.OnPhoneInputGyroscope -= Instance_OnPhoneInputGyroscope;
        DPPhoneInputManager.Instance.OnPhoneInputLinearAccelerationSensor -= Instance_OnPhoneInputLinearAccelerationSensor;
        DPPhoneInputManager.Instance.OnPhoneInputAccelerometer -= DetectShake;
        this.player.PlatformController.OnJumpAction -= PlatformController_OnJumpAction;
        this.player.PlatformController.OnHitGround -= PlatformController_OnHitGround;
    }




}
