/*
 * Point mass for a spring chain: forces are summed into Force each step, then Simulate moves the
 * position with a Verlet step from OldPosition. Velocity is advanced separately because the rope's
 * damping terms read it. The owning simulator clears Force through Init before new forces are
 * added. Attach and detach calls are passed on when the simulator is a rope.
 */
using UnityEngine;


public class DFMass : MonoBehaviour
{
    [HideInInspector]
    public Vector3 Velocity = Vector3.zero;
    [HideInInspector]
    public Vector3 Force = Vector3.zero;

    public DPSimulation simulator;

    public float mass;
    /// <summary>
    /// 最大力
    /// </summary>
    float maxForce = 5000;
    /// <summary>
    /// 最后位置
    /// </summary>
    [HideInInspector]
    public Vector3 OldPosition;

    [HideInInspector]
    public Vector3 extraForce = Vector3.zero;
    [HideInInspector]
    public bool useExtraForce = false;
    void Start()
    {
        OldPosition = transform.position;
    }
    /// <summary>
    /// 添加一个力量
    /// </summary>
    /// <param name="force"></param>
    public void AddForce(Vector3 force)
    {
        // Only x and y are clamped, and after every addition, so the order of calls matters; for
        // example, 4000 + 2000 on x becomes 5000.
        Force += force;
        if (Mathf.Abs(Force.x) > maxForce) Force.x = maxForce * Mathf.Sign(Force.x);
        if (Mathf.Abs(Force.y) > maxForce) Force.y = maxForce * Mathf.Sign(Force.y);
    }

    public void Init()
    {
        Force = Vector3.zero;
    }

    public void Simulate()
    {
        Vector3 acceleration = Force * (1 / mass);
        var position = transform.position;
        transform.position += transform.position - OldPosition + acceleration * Time.fixedDeltaTime * Time.fixedDeltaTime;
        Velocity += acceleration * Time.deltaTime;
        OldPosition = position;
    }

    private void PlayerAttachEvent()
    {
        if (simulator is DFRopeSimulation rope) rope.PlayerAttachEvent();
    }

    private void PlayerDettachEvent()
    {
        if (simulator is DFRopeSimulation rope) rope.PlayerDettachEvent();
    }
}
