namespace Belderix.AI
{
    /// <summary>
    /// Pistol must stay at 2: AI.StartGun maps it to heavyWeapons[0] and the later types to the
    /// heavy weapons after it.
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
