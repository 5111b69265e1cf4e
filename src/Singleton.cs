using UnityEngine;

public class SingletonBase<T> : MonoBehaviour where T : SingletonBase<T>
{
    public static T Instance { get; protected set; }
}

public class Singleton<T> : SingletonBase<T> where T : Singleton<T>
{
    #region Game Engine Methods
    private void Awake()
    {
        Instance = (T)this;
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }
    #endregion
}
