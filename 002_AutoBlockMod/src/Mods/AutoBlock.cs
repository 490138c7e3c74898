/*
 * Turns the blocking assist on and off from the settings and sends each mission tick to the
 * blocking mode named in the config. Execute runs on every application tick. It reloads the config
 * if the file changed, applies both Harmony patches the first time UseAutoBlock is true, and
 * removes them when it turns false. While patched, the ControlTick postfix calls the chosen mode's
 * Prefix to decide a block direction. The OnPreMissionTick postfix then calls that mode's Postfix
 * to write the defend flags and applies any pending look or dodge vector. The two hooks share
 * state only through AutoBlockerBase's static properties.
 */
using HarmonyLib;
using System;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.MissionViews;

namespace AutoBlockMod.Mods;

public static class AutoBlock
{
    /// <summary>
    /// Non-null means both patches are currently applied, so the field doubles as the patched flag.
    /// </summary>
    private static Harmony? _harmony;

    /// <summary>
    /// A style string that doesn't parse gives Off, and neither switch below has an Off case, so
    /// the patches then do nothing.
    /// </summary>
    public static WeaponBlockStyle GetWeaponBlockStyle()
        => Enum.TryParse<WeaponBlockStyle>(Settings.Instance.AutoBlockStyle, out var style) ? style : WeaponBlockStyle.Off;

    public static void Execute(float deltaTime)
    {
        // Reloading here lets a config edit take effect on the next tick, including switching the
        // patches on or off.
        Settings.Instance.RefreshIfChanged();

        if (Settings.Instance.UseAutoBlock)
        {
            // Patches are applied only once per enable, because the field stays set until the
            // setting is turned off.
            if (_harmony is null)
            {
                _harmony = new Harmony("AutoBlockMod.Mods.AutoBlock");
                _harmony.CreateClassProcessor(typeof(ControlTickPatch)).Patch();
                _harmony.CreateClassProcessor(typeof(OnPreMissionTickPatch)).Patch();
            }
        }
        else
        {
            if (_harmony is not null)
            {
                // Removes only the patches registered under this Harmony id; clearing the field
                // lets a later enable patch again.
                _harmony.UnpatchAll("AutoBlockMod.Mods.AutoBlock");
                _harmony = null;
            }
        }
    }
}

[HarmonyPatch(typeof(MissionMainAgentController), "ControlTick")]
class ControlTickPatch
{
    /// <summary>
    /// Skipped when there's no mission screen or main agent, so every mode's Prefix can rely on
    /// Agent.Main being set.
    /// </summary>
    static void Postfix(MissionMainAgentController __instance)
    {
        if (__instance.MissionScreen is not null && Agent.Main is not null)
        {
            switch (AutoBlock.GetWeaponBlockStyle())
            {
                case WeaponBlockStyle.Auto:
                    AutoBlocker.AutoBlockMode.Prefix();
                    break;
                case WeaponBlockStyle.Flexible:
                    AutoBlocker.FlexibleBlockMode.Prefix();
                    break;
                case WeaponBlockStyle.Hold:
                    AutoBlocker.HoldBlockMode.Prefix();
                    break;
                case WeaponBlockStyle.OnClick:
                    AutoBlocker.OnClickBlockMode.Prefix();
                    break;
                case WeaponBlockStyle.Drag:
                    AutoBlocker.DragBlockMode.Prefix();
                    break;
                case WeaponBlockStyle.Move:
                    AutoBlocker.MoveBlockMode.Prefix();
                    break;
            }
        }
    }
}

[HarmonyPatch(typeof(MissionMainAgentController), nameof(MissionMainAgentController.OnPreMissionTick))]
class OnPreMissionTickPatch
{
    static void Postfix(MissionMainAgentController __instance, float dt)
    {
        if (__instance.MissionScreen is not null && Agent.Main is not null)
        {
            switch (AutoBlock.GetWeaponBlockStyle())
            {
                case WeaponBlockStyle.Auto:
                    AutoBlocker.AutoBlockMode.Postfix();
                    break;
                case WeaponBlockStyle.Flexible:
                    AutoBlocker.FlexibleBlockMode.Postfix();
                    break;
                case WeaponBlockStyle.Hold:
                    AutoBlocker.HoldBlockMode.Postfix();
                    break;
                case WeaponBlockStyle.OnClick:
                    AutoBlocker.OnClickBlockMode.Postfix();
                    break;
                case WeaponBlockStyle.Drag:
                    AutoBlocker.DragBlockMode.Postfix();
                    break;
                case WeaponBlockStyle.Move:
                    AutoBlocker.MoveBlockMode.Postfix();
                    break;
            }

            var settings = Settings.Instance;

            // Vec3.Zero serves as "nothing pending", and the vector is reset after use, so each
            // computed look direction is applied in one tick only.
            if (settings.UseAutoBlockDirectionAssist && AutoBlocker.AutoBlockerBase.LookDirVec != Vec3.Zero)
            {
                Agent.Main.LookDirection = AutoBlocker.AutoBlockerBase.LookDirVec;
                AutoBlocker.AutoBlockerBase.LookDirVec = Vec3.Zero;
            }

            // Same one-shot rule as the look vector: a dodge is written once and then cleared
            // until a mode sets a new one.
            if (settings.UseAutoBlockDodge && AutoBlocker.AutoBlockerBase.DodgeVec != Vec2.Zero)
            {
                Agent.Main.MovementInputVector = AutoBlocker.AutoBlockerBase.DodgeVec;
                AutoBlocker.AutoBlockerBase.DodgeVec = Vec2.Zero;
            }
        }
    }
}
