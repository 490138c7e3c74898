/*
 * While the defend key is held and an attacking enemy is in focus, turns the player's block toward
 * that enemy's attack. Unlike the Auto mode, BlockDirection isn't reset every tick, so the last
 * direction stays held until a new attack past 30% progress changes it. Each change costs one tick
 * in which every defend flag is cleared first.
 */
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace AutoBlockMod.Mods.AutoBlocker;

public static class HoldBlockMode
{
    /// <summary>
    /// True when Prefix found a focus enemy this tick; without one, Postfix leaves the player's
    /// flags alone except for a pending reset.
    /// </summary>
    private static bool IsActive { get; set; }
    private static bool IsReset { get; set; }

    public static void Prefix()
    {
        var focusEnemy = AutoBlockerBase.GetFocusEnemy();

        IsActive = focusEnemy is not null;

        if (!IsActive || !AutoBlockerBase.IsDefendKeyDown())
            return;

        var blockDir = AutoBlockerBase.AttackToBlockDir.TryGetValue(focusEnemy.AttackDirection, out var dir) ? dir : 0;
        if (blockDir != 0)
        {
            var progress = focusEnemy.GetCurrentActionProgress(1);

            // The reset is requested when 30% progress allows the switch to a new direction.
            // Until then the previous BlockDirection stays applied.
            if (progress >= 0.3f)
            {
                if (AutoBlockerBase.BlockDirection != blockDir)
                    IsReset = true;

                AutoBlockerBase.BlockDirection = blockDir;
            }
        }

        // Dodge and look vectors are queued for any focused attack, even one below 30% progress
        // that hasn't changed the direction.
        AutoBlockerBase.DodgeVec = AutoBlockerBase.DodgeBasedOnAttackDirection(focusEnemy);
        AutoBlockerBase.LookDirVec = AutoBlockerBase.RotateBodyTowardsTarget(focusEnemy);
    }

    public static void Postfix()
    {
        if (!AutoBlockerBase.IsDefendKeyDown()) return;

        lock (Agent.Main)
        {
            if (IsReset)
            {
                Agent.Main.MovementFlags &= ~(Agent.MovementControlFlag.DefendLeft | Agent.MovementControlFlag.DefendRight | Agent.MovementControlFlag.DefendUp | Agent.MovementControlFlag.DefendDown);
                IsReset = false;
            }
            else if (IsActive && (Agent.Main.MovementFlags & AutoBlockerBase.BlockDirection) is 0)
            {
                Agent.Main.MovementFlags &= ~(Agent.MovementControlFlag.DefendLeft | Agent.MovementControlFlag.DefendRight | Agent.MovementControlFlag.DefendUp | Agent.MovementControlFlag.DefendDown);
                Agent.Main.MovementFlags |= AutoBlockerBase.BlockDirection;
            }
        }
    }
}
