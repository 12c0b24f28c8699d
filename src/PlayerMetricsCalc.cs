/*
 * Debug overlay that measures each jump and names the current animation. Start hooks the sibling
 * PlatformController: OnJumpAction records start time, height and x and sets pulou, while
 * FixedUpdate raises maxH to the highest y seen and draws a red trail. OnHitGround, only after a
 * recorded jump, writes the height gained and horizontal distance into the static status string.
 * OnGUI prints that status with the animator state name and the attack and defense strings on
 * every GUI pass.
 */
using UnityEngine;

public class PlayerMetricsCalc : MonoBehaviour
{
  private PlatformController pc;
  [SerializeField] private Animator anim;
  private bool pulou;
  private float jumpTimer;
  private float startH;
  private float startX;
  private float currentH;
  private float maxH;
  private Vector3 lastPos = Vector3.zero;
  private string[] animStates = new string[31]
  {
    "Spawn",
    "Stand",
    "Walk",
    "Dash",
    "DashBack",
    "OpenItem",
    "Shocked",
    "Attack1",
    "Attack2",
    "Attack3",
    "Hit",
    "Jump",
    "Down",
    "EdgeGrab",
    "EdgeClimb",
    "AirAttack1",
    "AirAttack2",
    "AirAttack3",
    "Death",
    "DeathAir",
    "Crouch",
    "CrouchWalk",
    "CrouchAttack1",
    "CrouchAttack2",
    "CrouchAttack3",
    "LadderStand",
    "LadderUp",
    "LadderDown",
    "LadderAttack1",
    "LadderAttack2",
    "LadderAttack3"
  };
  private string statusAttack = "";
  private string statusDefense = "";
  private bool inverteuVel;
  /// <summary>
  /// Static, so the latest jump result is shared by all instances.
  /// </summary>
  private static string status = "";

  private void Start()
  {
    this.pc = this.GetComponent<PlatformController>();
    this.pc.OnJumpAction += () =>
    {
      this.jumpTimer = Time.time;
      this.startH = this.transform.position.y;
      this.currentH = this.transform.position.y;
      this.startX = this.transform.position.x;
      this.maxH = this.transform.position.y;
      this.inverteuVel = false;
      this.pulou = true;
    };
    this.pc.OnHitGround += () =>
    {
      if (!this.pulou)
        return;
      this.pulou = false;
      // Example: a jump from y 10 that peaks at 42 and lands 30 units to the right gives H:32 and
      // D:30.
      PlayerMetricsCalc.status = "\nH:" + (this.maxH - this.startH).ToString() + "\nD:" + (this.transform.position.x - this.startX).ToString();
    };
    this.lastPos = this.transform.position;
  }

  /// <summary>
  /// Tests layer 0 against each known name in order and returns the first match, or err when the
  /// state is none of them.
  /// </summary>
  private string GetCurrentAnimation()
  {
    foreach (string animState in this.animStates)
    {
      if (this.anim.GetCurrentAnimatorStateInfo(0).IsName(animState))
        return animState;
    }
    return "err";
  }

  private void FixedUpdate()
  {
    // Drawn 5 units above the path between the previous and the current physics step, lingering
    // for one second.
    Debug.DrawLine(this.transform.position + Vector3.up * 5f, this.lastPos + Vector3.up * 5f, Color.red, 1f);
    this.lastPos = this.transform.position;
    this.currentH = this.transform.position.y;
    // Keeps maxH as the highest y reached since the last jump started.
    if (this.currentH <= this.maxH)
      return;
    this.maxH = this.currentH;
  }

  private void LateUpdate()
  {
  }

  private void OnGUI() => GUILayout.Label("\n\n\n\n\n\n\nStatus: " + PlayerMetricsCalc.status + "\nAnim: " + this.GetCurrentAnimation() + "\nDamage: " + this.statusAttack + "\nDefense: " + this.statusDefense);
}
