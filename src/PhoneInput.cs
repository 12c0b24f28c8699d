/*
 * Drives a rigidbody from phone gyroscope data and watches accelerometer data for shakes.
 * Gyroscope readings set the angular velocity of obj's rigidbody directly and move a two-state
 * flag: state 1 while the phone turns fast, and state 0 once it has slowed and a wait has passed.
 * A coroutine started in Start eases this object's own rotation back to identity each frame, but
 * only in state 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhoneInput : MonoBehaviour
{
    [SerializeField]
    private Transform obj;

    [SerializeField]
    private float rotationStateChangeThreshold = 2;

    [SerializeField]
    private float rotationResetWaitTime = 1;

    [SerializeField]
    private float resetRotationSpeed = 400;

    private Rigidbody rb;

    DPMotionLPF gravityLPFX;
    DPMotionLPF gravityLPFY;
    DPMotionLPF gravityLPFZ;
    // Start is called before the first frame update
    void Start()
    {
        rb = obj.GetComponent<Rigidbody>();
       DPPhoneInputManager.Instance.OnPhoneInputAccelerometer += DetectShake;

        DPPhoneInputManager.Instance.OnPhoneInputGyroscope += Instance_OnPhoneInputGyroscope;
        gravityLPFX = new DPMotionLPF(0.3f);
        gravityLPFY = new DPMotionLPF(0.3f);
        gravityLPFZ = new DPMotionLPF(0.3f);

        StartCoroutine(resetRotation());




    }

    void Instance_OnPhoneInputLinearAccelerationSensor(float x, float y, float z)
    {
        float speed = 10 * y;
        obj.position += transform.forward * speed * Time.deltaTime;
    }

    void Instance_OnPhoneInputGravitySensor(float x, float y, float z)
    {
        Debug.Log(string.Format("Gravity {0} {1} {2}", x, y, z));
        x = gravityLPFX.Filter(x);
        y = gravityLPFY.Filter(y);
        z = gravityLPFZ.Filter(z);

        x = Mathf.Abs(x) < 0.01 ? 0 : x;
        y = Mathf.Abs(y) < 0.01 ? 0 : y;
        z = Mathf.Abs(z) < 0.01 ? 0 : z;

        obj.transform.localRotation = Quaternion.LookRotation(obj.transform.forward, new Vector3(x, y, z));
    }

    void Instance_OnPhoneInputGyroscope(float x, float y, float z)
    {
        // Angular velocity is replaced, not added to, so the body spins at exactly the last
        // reported rate until the next reading arrives.
        rb.angularVelocity = new Vector3(x, y, z);

        if (rotationState == 0)
        {
            // Squared magnitudes are compared to avoid a square root. With the default threshold
            // of 2, the test is sqrMagnitude > 4.
            if (rb.angularVelocity.sqrMagnitude > rotationStateChangeThreshold * rotationStateChangeThreshold)
            {
                Debug.Log("Change state to 1 vel= " + rb.angularVelocity.magnitude);
                rotationState = 1;
                timeLastMagChange = Time.time;
                return;
            }
        }

        if (rotationState == 1)
        {
            // The wait counts from entering state 1, not from the last fast reading. With the
            // default 1 s, entering at t = 5.0 and slowing at t = 5.4 stays in state 1, while a
            // slow reading at t = 6.1 returns to 0.
            if (rb.angularVelocity.sqrMagnitude < rotationStateChangeThreshold * rotationStateChangeThreshold && Time.time - timeLastMagChange > rotationResetWaitTime)
            {
                Debug.Log("go back");
                rotationState = 0;
            }
        }
    }

    int rotationState = 0;
    float timeLastMagChange = 0;


    /// <summary>
    /// Starting both values at standard gravity means the first reading from a phone at rest gives
    /// a delta near zero instead of a false shake.
    /// </summary>
    float mAccelCurrent = 9.80665f;
    float mAccelLast = 9.80665f;
    float mAccel = 0;



    IEnumerator resetRotation()
    {
        while (true)
        {


            if (rotationState == 0)
            {
                // RotateTowards limits each step to resetRotationSpeed times deltaTime degrees,
                // which is about 6.7 degrees per frame at the default 400 and 60 fps.
                transform.localRotation = Quaternion.RotateTowards(transform.localRotation, Quaternion.identity, resetRotationSpeed * Time.deltaTime);
            }


            yield return null;
        }
    }

    void DetectShake(float x, float y, float z)
    {
        mAccelLast = mAccelCurrent;
        mAccelCurrent = Mathf.Sqrt(x * x + y * y + z * z);
        float delta = mAccelCurrent - mAccelLast;
        // mAccel is a decaying sum of magnitude changes. A jump from 9.8 to 14 adds 4.2, which
        // passes the threshold of 3 and logs a shake. Returning to 9.8 on the next reading gives
        // 4.2 * 0.9 - 4.2 = -0.42.
        mAccel = mAccel * 0.9f + delta;
        if (mAccel > 3f)
        {
            Debug.Log("Shake: " + mAccel);
        }
    }
}
