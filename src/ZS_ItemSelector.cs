using UnityEngine;

public class ZS_ItemSelector : MonoBehaviour
{
    public enum WeaponSlot
    {
        Slot_1,
        Slot_2,
        Slot_3
    }

    [System.Flags]
    public enum WeaponMask
    {
        Slot_1 = 1,
        Slot_2 = 2,
        Slot_3 = 4
    }

    [SerializeField] private ZS_WeaponBase[] weapons = new ZS_WeaponBase[3];

    public ZS_AnimationWeaponReceiver WeaponAnimator => GetComponent<ZS_AnimationWeaponReceiver>();
    public AnimatorEvents AnimatorEvents => GetComponent<AnimatorEvents>();

    public ZS_WeaponBase GetWeapon(WeaponSlot slot) => weapons[(int)slot];

    public void Trigger_Draw() => GetComponent<Animator>().SetTrigger("Draw");
}
