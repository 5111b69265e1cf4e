/*
 * Limits firing to the level's shots per second and tracks presses. SetTrigger receives the press
 * state, Trigger records each shot's time and count, and CanFire and ShouldStop answer from those
 * values.
 */
using UnityEngine;

public class ZS_WeaponTrigger : ZS_WeaponPart
{
    public enum TriggerState
    {
        Pressed,
        Released
    }

    #region Serialize Fields
    [SerializeField] private bool fullAuto;
    [SerializeField] private float[] shotsPerSecond;
    #endregion

    private TriggerState state = TriggerState.Released;
    /// <summary>
    /// Negative infinity lets the first shot fire at once.
    /// </summary>
    private float lastShotTime = float.NegativeInfinity;
    private int shotsThisPress;

    public float ShotsPerSecond(int level) => shotsPerSecond[level];

    /// <summary>
    /// For example, 4 shots per second gives a delay of 0.25 seconds.
    /// </summary>
    public float ShotDelay() => 1f / ShotsPerSecond(Weapon.CurrentLevel);

    public bool CanFire() => Time.time - lastShotTime >= ShotDelay();

    public void Trigger()
    {
        lastShotTime = Time.time;
        shotsThisPress++;
    }

    // Stops on release; a semi-automatic trigger also stops after the one shot of its press.
    public bool ShouldStop() => state == TriggerState.Released || (!fullAuto && shotsThisPress > 0);

    public override void SetTrigger(TriggerState triggerState)
    {
        state = triggerState;
        if (triggerState == TriggerState.Pressed)
        {
            shotsThisPress = 0;
        }
    }
}
