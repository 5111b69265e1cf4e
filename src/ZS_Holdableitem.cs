using UnityEngine;

public class ZS_Holdableitem : MonoBehaviour
{
    #region Serialize Fields
    [SerializeField] private string itemName;
    [SerializeField] protected AnimatorOverrideController overrideController;
    #endregion


    #region Properties
    public ZS_ConnectedPlayerObject OwningPlayer { get; private set; }
    public ZS_CharacterControl CharacterControl { get; private set; }
    public ZS_ItemSelector ItemSelector { get; private set; }
    public AnimatorEvents AnimatorEvents { get; private set; }
    public bool IsEquipped { get; private set; }
    public AnimatorOverrideController OverrideController => overrideController;
    #endregion


    public string ItemName()
    {
        return itemName;
    }

    public virtual void AssignCharacterController(ZS_ConnectedPlayerObject player, ZS_CharacterControl controller, ZS_ItemSelector itemSelector, AnimatorEvents animatorEvents)
    {
        OwningPlayer = player;
        CharacterControl = controller;
        ItemSelector = itemSelector;
        AnimatorEvents = animatorEvents;
        OnOwnerSet(player);
    }

    protected virtual void OnOwnerSet(ZS_ConnectedPlayerObject owningPlayer)
    {
    }

    protected virtual void Awake()
    {
    }

    public virtual bool IsAvailable(ZS_PlayerControl activePlayer)
    {
        return true;
    }

    public virtual bool CanReload()
    {
        return false;
    }

    public virtual void Reload()
    {
    }

    public virtual void OnEquipped()
    {
        IsEquipped = true;
    }

    public virtual void OnUnequip()
    {
        IsEquipped = false;
    }

    public void GetComponents<T>(ref T[] components)
    {
        components = GetComponents<T>();
    }
}
