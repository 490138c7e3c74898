// Stands in for the game's TaleWorlds.Core: a weapon's class, length (cm) and speeds.
namespace TaleWorlds.Core
{
    /// <summary>
    /// The game's enum has many more classes than these four.
    /// </summary>
    public enum WeaponClass
    {
        OneHandedSword,
        TwoHandedSword,
        TwoHandedAxe,
        Bow,
    }

    public class WeaponComponentData
    {
        public WeaponClass WeaponClass { get; set; }
        public int WeaponLength { get; set; }
        public int SwingSpeed { get; set; }
        public int ThrustSpeed { get; set; }
    }

    public struct MissionWeapon
    {
        public MissionWeapon(WeaponComponentData item) => CurrentUsageItem = item;

        public WeaponComponentData CurrentUsageItem { get; }
        public bool IsEmpty => CurrentUsageItem == null;
    }
}
