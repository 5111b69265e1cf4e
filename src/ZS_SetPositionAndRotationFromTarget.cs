/*
 * Each frame, while the constraint is active, copies the target's world position and its local
 * Euler angles onto this transform.
 */
using UnityEngine;

public class ZS_SetPositionAndRotationFromTarget : MonoBehaviour
{
    public Transform Target;
    public bool constraintActive;

    private void Update()
    {
        if (constraintActive)
        {
            transform.position = Target.position;
            transform.localEulerAngles = Target.localEulerAngles;
        }
    }
}
