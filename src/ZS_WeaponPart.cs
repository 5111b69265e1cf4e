using UnityEngine;

// Base of the weapon's parts (trigger, magazine, ballistics, recoil): the weapon hands each of them its
// owner, equipping and trigger state; a part overrides what it uses.
public class ZS_WeaponPart : MonoBehaviour
{
    public ZS_WeaponBase Weapon => GetComponent<ZS_WeaponBase>();

    public virtual void AssignedCharacterController(ZS_ConnectedPlayerObject player, ZS_CharacterControl controller, ZS_ItemSelector itemSelector)
    {
    }

    public virtual void OnEquipped()
    {
    }

    public virtual void OnUnequip()
    {
    }

    public virtual void SetTrigger(ZS_WeaponTrigger.TriggerState triggerState)
    {
    }
}
