/// <summary>
/// A weapon part overriding none of the base class's empty hooks.
/// </summary>
public class ZS_WeaponRecoilControl : ZS_WeaponPart
{
}
