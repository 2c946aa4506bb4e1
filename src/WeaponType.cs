namespace Belderix.AI
{
    /// <summary>
    /// AI.StartGun maps Pistol to heavyWeapons[0] and the later types to the heavy weapons after
    /// it.
    /// </summary>
    public enum WeaponType
    {
        Grenade,
        Knife,
        Pistol,
        Shotgun,
        MP5,
        AK47,
        M4
    }
}
