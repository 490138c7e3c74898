using TaleWorlds.MountAndBlade;

namespace AutoBlockMod.Mods.AutoBlocker;

/// <summary>
/// OnClick mode: a click of defend blocks the focused enemy's attack for its block timing, then hands
/// the defend flags back to the player.
/// </summary>
public static class OnClickBlockMode
{
    private static bool WasDefendKeyDown { get; set; }
    private static float BlockEndTime { get; set; }

    public static void Prefix()
    {
        // A click is defend down on this tick and up on the tick before.
        var isDefendKeyDown = AutoBlockerBase.IsDefendKeyDown();
        var isClick = isDefendKeyDown && !WasDefendKeyDown;
        WasDefendKeyDown = isDefendKeyDown;
        if (!isClick) return;

        var focusEnemy = AutoBlockerBase.GetFocusEnemy();
        if (focusEnemy is null) return;

        AutoBlockerBase.BlockDirection = AutoBlockerBase.AttackToBlockDir.TryGetValue(focusEnemy.AttackDirection, out var dir) ? dir : 0;
        BlockEndTime = Mission.Current.CurrentTime + AutoBlockerBase.GetBlockTiming(focusEnemy);

        AutoBlockerBase.DodgeVec = AutoBlockerBase.DodgeBasedOnAttackDirection(focusEnemy);
        AutoBlockerBase.LookDirVec = AutoBlockerBase.RotateBodyTowardsTarget(focusEnemy);
    }

    public static void Postfix()
    {
        if (Mission.Current.CurrentTime >= BlockEndTime) return;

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
