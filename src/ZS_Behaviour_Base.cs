using UnityEngine;

// Base of a weapon's add-ons: told of its animation events and of equipping.
public class ZS_Behaviour_Base : MonoBehaviour
{
    public virtual void OnEvent(string eventName)
    {
    }

    public virtual void OnEquipped()
    {
    }

    public virtual void OnUnequip()
    {
    }
}
