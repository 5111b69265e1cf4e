/*
 * Sets Unity's global time scale and passes the new value to slow-motion listeners through the
 * global callback system.
 */
using UnityEngine;

public class ZS_SlowMoManager : Singleton<ZS_SlowMoManager>
{
    public float CurrentTimeScale
    {
        get => Time.timeScale;
        set
        {
            Time.timeScale = value;
            GlobalCallbackSystem.Call<ZS_IOnSlowMoChanged>(c => c.OnSlowMoChanged(value));
        }
    }
}
