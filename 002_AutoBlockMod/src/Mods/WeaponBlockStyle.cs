namespace AutoBlockMod.Mods;

/// <summary>
/// The block styles, named as AutoBlockStyle in config.json. Off runs no mode.
/// </summary>
public enum WeaponBlockStyle
{
    Off,
    Auto,
    Flexible,
    Hold,
    OnClick,
    Drag,
    Move,
}
