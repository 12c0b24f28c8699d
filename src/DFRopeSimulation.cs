/*
 * Rope simulation on top of DPSimulation. Start joins each neighbouring pair of child masses with
 * a spring whose rest length is their starting distance. FixedUpdate runs Operate, so each active
 * physics step adds spring, gravity, air friction and any queued extra force in Solve, then
 * integrates in Simulate and pins the first mass to this object. Update keeps the rope active only
 * while a tracked player is within 200 units on both x and y. Each reactivation restarts from the
 * stored start state with a short push on the last mass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DFRopeSimulation : DPSimulation
{
    DFSpring[] springs;

    DPEntity[] players = new DPEntity[2];

    public Vector3 Gravitation = new Vector3(0, -9.81f, 0);

    public float SpringFrictionConstant = 0.2f;

    public float SpringConstant = 10000;

    public float airFrictionConstant = 0.02f;

    public float ExtraForceScale = 1;

    public override void Start()
    {
        base.Start();

        players[0] = DPEngine.GetInstance("Player");
        players[1] = DPEngine.GetInstance("Player2");
        // n masses give n − 1 springs, with spring i joining masses i and i + 1; a chain of 5
        // masses has 4 springs.
        int SpringCount = masses.Length - 1;
        springs = new DFSpring[SpringCount];
        for (int i = 0; i < SpringCount; i++)
        {
            float SpringLength = (masses[i].transform.position - masses[(i + 1)].transform.position).magnitude;
            springs[i] = new DFSpring(masses[i], masses[i + 1], SpringConstant, SpringLength, SpringFrictionConstant);
        }
    }
    public override void ResetState()
    {
        base.ResetState();
        // This is reached from SetSimulationActive on each off-to-on switch, so every reactivation
        // starts the push again.
        StartCoroutine(aplicarForca());
    }




    /// <summary>
    /// Waits one physics step, then queues a 150-unit x force on the last mass on every fixed step
    /// until about 0.5 s has passed. It must re-queue each step because Solve clears the force
    /// after applying it; with fixedDeltaTime 0.02 that is about 25 steps.
    /// </summary>
    IEnumerator aplicarForca()
    {
        yield return new WaitForFixedUpdate();
        float t = 0;
        float tm = .5f;
        while (t <= tm)
        {
            masses[masses.Length - 1].extraForce = new Vector3(150, 0, 0);
       
            masses[masses.Length - 1].useExtraForce = true;
            yield return new WaitForFixedUpdate();
            t += Time.fixedDeltaTime;
        }
    }
    public override void Solve()
    {
        // Order matters because AddForce clamps after each addition, so the spring forces are
        // clamped before gravity and friction are added.
        for (int i = 0; i < springs.Length; i++)
        {
            springs[i].Solve();
        }
        for (int i = 0; i < masses.Length; i++)
        {
            masses[i].AddForce(Gravitation * masses[i].mass);  //添加重力
            masses[i].AddForce(-masses[i].Velocity * airFrictionConstant);  //添加空气阻力
            if (masses[i].useExtraForce)
            {
                masses[i].AddForce(masses[i].extraForce * ExtraForceScale);
                masses[i].extraForce = Vector3.zero;
                masses[i].useExtraForce = false;
            }
        }
      
            // Adds to mass2 only a term made of the relative velocity along the spring axis, plus
            // the axis direction scaled by rest length over current length and by fixedDeltaTime.
            // The sum is divided by the pair's total mass.
            for (int i = 0; i < springs.Length; i++)
            {

                var SpringLength = springs[i].SpringLength;
                var mass1 = springs[i].mass1;
                var mass2 = springs[i].mass2;
           
                Vector3 distance = mass2.transform.position - mass1.transform.position;
                Vector3 direction = distance.normalized;
                float distanceMagnitude = distance.magnitude;
                Vector3 force = Vector3.Dot(mass2.Velocity - mass1.Velocity, direction) * direction +
                           direction * ((SpringLength) / (distanceMagnitude)) * Time.fixedDeltaTime;

                float inverseMassSum = (1 / (mass1.mass + mass2.mass));

                mass2.AddForce(force * inverseMassSum);
            }

    }

    public override void Simulate()
    {
        base.Simulate();
        // Pinning after integration makes mass 0 follow the parent each step, ignoring its own
        // forces, so it keeps no velocity of its own either.
        masses[0].transform.position = this.transform.position;
        masses[0].Velocity = Vector3.zero;
    }


    void FixedUpdate()
    {
        Operate();
    }
    void Update()
    {
        // Each player is checked with a box test on x and y, not a distance. A null entry is
        // skipped, and repeated calls with the same state change nothing.
        if (players[0] == null && players[1] == null) return;
        if (players[0] != null && Mathf.Abs(players[0].transform.position.x - this.transform.position.x) < 200 && Mathf.Abs(players[0].transform.position.y - this.transform.position.y) < 200)
        {
     
            SetSimulationActive(true);
        }
        else if (players[1] != null && Mathf.Abs(players[1].transform.position.x - this.transform.position.x) < 200 && Mathf.Abs(players[1].transform.position.y - this.transform.position.y) < 200)
        {
              SetSimulationActive(true);

        }

        else
        {
            SetSimulationActive(false);
        }
    }

    #region 绑定事件
    /// <summary>
    /// Subscribers are invoked only when at least one is attached.
    /// </summary>
    public delegate void voidDelegate();

    public event voidDelegate OnPlayerAttach;
    public event voidDelegate OnPlayerDetatch;

    public void PlayerAttachEvent()
    {
        if (OnPlayerAttach != null)
        {
            OnPlayerAttach();

        }
    }
    public void PlayerDettachEvent()
    {
        if (OnPlayerDetatch != null)
        {
            OnPlayerDetatch();
        }
    }
    #endregion
}
