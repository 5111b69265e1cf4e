/*
 * Fetches the player's item selector and health from its own GameObject.
 */
using UnityEngine;

public class ZS_PlayerControl : MonoBehaviour
{
    public ZS_ItemSelector ItemSelection => GetComponent<ZS_ItemSelector>();
    public ZS_Health Health => GetComponent<ZS_Health>();
}
