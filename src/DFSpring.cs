/*
 * Damped spring between two masses. Solve applies a Hooke force toward the rest length plus
 * friction on the masses' relative velocity, in equal and opposite amounts to each end, then turns
 * mass1 to face mass2.
 */
using System;
using UnityEngine;


[Serializable]
public class DFSpring
{
    public DFMass mass1;
    public DFMass mass2;
    public float SpringConstant;
    public float SpringLength;
    public float FrictionConstant;

    public DFSpring(DFMass mass1, DFMass mass2, float SpringConstant, float SpringLength, float FrictionConstant)
    {
        this.mass1 = mass1;
        this.mass2 = mass2;
        this.SpringLength = SpringLength;
        this.SpringConstant = SpringConstant;
        this.FrictionConstant = FrictionConstant;
    }

    public void Solve()
    {
        Vector3 distance = mass1.transform.position - mass2.transform.position;
        float distanceMagnitude = distance.magnitude;

        Vector3 springForce = Vector3.zero;
        if (distanceMagnitude != 0)
            springForce = (distance / distanceMagnitude) * (distanceMagnitude - SpringLength) * -SpringConstant;
        springForce += -(mass1.Velocity - mass2.Velocity) * FrictionConstant;

        mass1.AddForce(springForce);
        mass2.AddForce(-springForce);

        float radian = (Mathf.Atan2((mass2.transform.position.y -
                                     mass1.transform.position.y),
            (mass2.transform.position.x -
             mass1.transform.position.x)
        ));
        mass1.transform.localRotation = Quaternion.Euler(0, 0, (radian * (57.29578f)) + 90);
    }
}
