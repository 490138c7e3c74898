/*
 * Automatic blocking that works only while the player holds the defend key. Prefix chooses the
 * defend direction for the focused enemy's attack and, with the key down, also queues dodge and
 * look vectors. Postfix writes that direction into the flags. BlockDirection is reset to 0 at the
 * start of each Prefix, so holding defend with no attacking enemy clears the defend flags.
 */
using TaleWorlds.MountAndBlade;

namespace AutoBlockMod.Mods.AutoBlocker;

public static class FlexibleBlockMode
{
    public static void Prefix()
    {
        AutoBlockerBase.BlockDirection = 0;

        var focusEnemy = AutoBlockerBase.GetFocusEnemy();
        if (focusEnemy is null) return;

        if (AutoBlockerBase.IsDefendKeyDown())
        {
            var progress = focusEnemy.GetCurrentActionProgress(1);
            // Below 30% progress the direction stays 0, and Postfix then clears every defend flag
            // for that tick.
            if (progress >= 0.3f)
                AutoBlockerBase.BlockDirection = AutoBlockerBase.AttackToBlockDir.TryGetValue(focusEnemy.AttackDirection, out var dir) ? dir : 0;

            AutoBlockerBase.DodgeVec = AutoBlockerBase.DodgeBasedOnAttackDirection(focusEnemy);
            AutoBlockerBase.LookDirVec = AutoBlockerBase.RotateBodyTowardsTarget(focusEnemy);
        }
        else
        {
            AutoBlockerBase.BlockDirection = AutoBlockerBase.AttackToBlockDir.TryGetValue(focusEnemy.AttackDirection, out var dir) ? dir : 0;
        }
    }

    public static void Postfix()
    {
        if (!AutoBlockerBase.IsDefendKeyDown()) return;

        lock (Agent.Main)
        {
            if ((Agent.Main.MovementFlags & AutoBlockerBase.BlockDirection) is 0)
            {
                Agent.Main.MovementFlags &= ~(Agent.MovementControlFlag.DefendLeft | Agent.MovementControlFlag.DefendRight | Agent.MovementControlFlag.DefendUp | Agent.MovementControlFlag.DefendDown);
                Agent.Main.MovementFlags |= AutoBlockerBase.BlockDirection;
            }
        }
    }
}
