using UnityEngine;

public enum ESourceOfCachedComponent
{
    Self
}

[System.Serializable]
public class CachedComponent<T> where T : class
{
    private readonly Component owner;
    private T component;

    public CachedComponent(Component owner)
    {
        this.owner = owner;
    }

    // Only components on the owner itself are looked up; the flags are kept for the callers' signature.
    public CachedComponent(Component owner, ESourceOfCachedComponent source, bool mustExist, bool cache, bool searchParents, bool searchChildren) : this(owner)
    {
    }

    public T GetComponent => component ??= owner.GetComponent<T>();
}
