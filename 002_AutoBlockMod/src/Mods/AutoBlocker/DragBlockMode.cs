/*
 * Player-directed blocking while the defend key is held. Prefix takes the defend direction the
 * game reports for the player's own input and stores it. Postfix keeps that stored direction set
 * in the movement flags. When the direction changes, Postfix spends one tick clearing every defend
 * flag before the new one is applied on the next tick.
 */
using TaleWorlds.MountAndBlade;

namespace AutoBlockMod.Mods.AutoBlocker;

public static class DragBlockMode
{
    /// <summary>
    /// Set by Prefix when the stored direction changes, and cleared by Postfix after it has wiped
    /// the defend flags for one tick.
    /// </summary>
    private static bool IsReset { get; set; }

    public static void Prefix()
    {
        if (!AutoBlockerBase.IsDefendKeyDown()) return;

        // A zero flag keeps the earlier direction, so the last chosen direction stays held for as
        // long as the key is down.
        var blockDir = Agent.Main.GetDefendMovementFlag();
        if (blockDir != 0)
        {
            if (AutoBlockerBase.BlockDirection != blockDir)
                IsReset = true;

            AutoBlockerBase.BlockDirection = blockDir;
        }

        var focusEnemy = AutoBlockerBase.GetFocusEnemy();
        if (focusEnemy is not null)
        {
            AutoBlockerBase.DodgeVec = AutoBlockerBase.DodgeBasedOnAttackDirection(focusEnemy);
            AutoBlockerBase.LookDirVec = AutoBlockerBase.RotateBodyTowardsTarget(focusEnemy);
        }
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
            else if ((Agent.Main.MovementFlags & AutoBlockerBase.BlockDirection) is 0)
            {
                Agent.Main.MovementFlags &= ~(Agent.MovementControlFlag.DefendLeft | Agent.MovementControlFlag.DefendRight | Agent.MovementControlFlag.DefendUp | Agent.MovementControlFlag.DefendDown);
                Agent.Main.MovementFlags |= AutoBlockerBase.BlockDirection;
            }
        }
    }
}
