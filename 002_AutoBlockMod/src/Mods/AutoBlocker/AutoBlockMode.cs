/*
 * Fully automatic blocking. Each tick Prefix picks the defend direction for the focused enemy's
 * attack once that attack is 30% through. Postfix forces that direction into the movement flags,
 * but only while the player is not holding the defend key.
 */
using TaleWorlds.MountAndBlade;

namespace AutoBlockMod.Mods.AutoBlocker;

public static class AutoBlockMode
{
    public static void Prefix()
    {
        AutoBlockerBase.BlockDirection = 0;

        var focusEnemy = AutoBlockerBase.GetFocusEnemy();

        if (focusEnemy is not null)
        {
            var progress = focusEnemy.GetCurrentActionProgress(1);
            if (progress >= 0.3f)
                AutoBlockerBase.BlockDirection = AutoBlockerBase.AttackToBlockDir.TryGetValue(focusEnemy.AttackDirection, out var dir) ? dir : 0;

            if (!AutoBlockerBase.IsDefendKeyDown())
            {
                AutoBlockerBase.DodgeVec = AutoBlockerBase.DodgeBasedOnAttackDirection(focusEnemy);
                AutoBlockerBase.LookDirVec = AutoBlockerBase.RotateBodyTowardsTarget(focusEnemy);
            }
        }
    }

    public static void Postfix()
    {
        if (AutoBlockerBase.IsDefendKeyDown()) return;

        lock (Agent.Main)
        {
            // If the direction is already set, nothing changes; otherwise all four defend bits are
            // cleared so only one is held. A BlockDirection of 0 makes this test pass, so every
            // defend flag is cleared.
            if ((Agent.Main.MovementFlags & AutoBlockerBase.BlockDirection) is 0)
            {
                Agent.Main.MovementFlags &= ~(Agent.MovementControlFlag.DefendLeft | Agent.MovementControlFlag.DefendRight | Agent.MovementControlFlag.DefendUp | Agent.MovementControlFlag.DefendDown);
                Agent.Main.MovementFlags |= AutoBlockerBase.BlockDirection;
            }
        }
    }
}
