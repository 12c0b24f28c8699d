/*
 * Base for mass-chain simulations. Start collects every DFMass under this object, links each one
 * to this simulator and records its start position and rotation, which ResetState restores.
 * Operate runs a step only while Active, in the order Init (clear forces), Solve (overridden to
 * add forces) and Simulate (integrate each mass). The neighbour lookups return the DPEntity on the
 * adjacent entry of masses.
 */
using UnityEngine;

public class DPSimulation : MonoBehaviour
{
    public DFMass[] masses;

    public DFMass GetMass(int index)
    {
        return masses[index];
    }

    protected bool Active;

    public void SetSimulationActive(bool state)
    {
        // Only an off-to-on switch resets the masses. Switching off just clears the flag, so the
        // masses stay where they are until the next activation.
        if (state == Active) return;
        if (Active && !state)
        {
            Active = false;
            return;
        }

        if (Active == false)
        {
            if (state)
            {
                ResetState();
                Active = true;
            }
        }
    }

    private PositionRotation[] startValues;

    public struct PositionRotation
    {
        public Vector3 position;
        public Quaternion rotation;

        public PositionRotation(Vector3 p, Quaternion q)
        {
            position = p;
            rotation = q;
        }
    }
    public virtual void ResetState()
    {
        for (int i = 0; i < masses.Length; i++)
        {
            // startValues follows the order of masses, so masses must not be reassigned after
            // Start. OldPosition is set as well, so the next Verlet step carries no leftover
            // motion.
            masses[i].transform.position = startValues[i].position;
            masses[i].transform.rotation = startValues[i].rotation;
            masses[i].OldPosition = startValues[i].position;
            masses[i].Velocity = Vector3.zero;
            masses[i].Force = Vector3.zero;
        }
    }
    public virtual void Start()
    {
        masses = GetComponentsInChildren<DFMass>();
        foreach (var m in masses)
        {
            m.simulator = this;
            m.Init();
        }

        startValues = new PositionRotation[masses.Length];
        for (int i = 0; i < masses.Length; i++)
        {
            startValues[i] = new PositionRotation(masses[i].transform.position, masses[i].transform.rotation);
        }
    }

    public virtual void Init()
    {
        foreach (var m in masses)
        {
            m.Init();
        }
    }
    public virtual void Solve()
    {

    }
    public virtual void Simulate()
    {
        for (int i = 0; i < masses.Length; i++)
        {
            masses[i].Simulate();
        }
    }
    public virtual void Operate()
    {
        if (Active == false) return;
        Init();
        Solve();
        Simulate();
    }

    public DPEntity GetNextMass(DFMass mass)
    {
        // Linear search by reference. A mass not in the array, or one with no neighbour on that
        // side, yields null, and so does a neighbour without a DPEntity component.
        int index = -1;
        for (int i = 0; i < masses.Length; i++)
        {
            if (mass == masses[i])
            {
                index = i;
                break;
            }
        }
        if (index == -1) return null;
        if (index + 1 >= masses.Length) return null;
        return masses[index + 1].GetComponent<DPEntity>();
    }

    public DPEntity GetPrevMass(DFMass mass)
    {
        int index = -1;
        for (int i = 0; i < masses.Length; i++)
        {
            if (mass == masses[i])
            {
                index = i;
                break;
            }
        }
        if (index == -1) return null;
        if (index - 1 < 0) return null;
        return masses[index - 1].GetComponent<DPEntity>();
    }
}
