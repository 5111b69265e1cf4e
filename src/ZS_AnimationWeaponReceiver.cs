using UnityEngine;

public class ZS_AnimationWeaponReceiver : MonoBehaviour
{
    public void OverrideController(AnimatorOverrideController controller) => GetComponent<Animator>().runtimeAnimatorController = controller;

    public void SetTargetFireSpeed(float speed) => GetComponent<Animator>().SetFloat("FireSpeed", speed);
}
