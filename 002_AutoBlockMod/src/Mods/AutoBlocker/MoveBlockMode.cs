/*
 * Lets the player choose the block direction with the movement keys while holding defend: forward,
 * back, left and right give defend up, down, left and right. Prefix stores the chosen direction
 * and flags a reset when it changes. Postfix first clears every defend flag for one tick after a
 * change, and otherwise keeps the stored direction set. Releasing the movement keys keeps the last
 * direction. A focused enemy, if there is one, still supplies dodge and look vectors.
 */
using TaleWorlds.MountAndBlade;

namespace AutoBlockMod.Mods.AutoBlocker;

public static class MoveBlockMode
{
    /// <summary>
    /// These ids are passed to InputManager.IsGameKeyDown, one for each of the four checks below.
    /// </summary>
    private const int MoveForwardKey = 0;
    private const int MoveBackwardKey = 1;
    private const int MoveLeftKey = 2;
    private const int MoveRightKey = 3;

    private static bool IsReset { get; set; }

    public static void Prefix()
    {
        if (!AutoBlockerBase.IsDefendKeyDown()) return;

        var blockDir = GetMoveKeyToDefendDirection();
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

    /// <summary>
    /// Tests the keys in the order forward, backward, left, right and returns the first one held,
    /// so forward and left together give DefendUp. It returns 0 with no input manager or with no
    /// key held.
    /// </summary>
    private static Agent.MovementControlFlag GetMoveKeyToDefendDirection()
    {
        if (Mission.Current?.InputManager is null)
            return 0;

        if (Mission.Current.InputManager.IsGameKeyDown(MoveForwardKey))
            return Agent.MovementControlFlag.DefendUp;
        if (Mission.Current.InputManager.IsGameKeyDown(MoveBackwardKey))
            return Agent.MovementControlFlag.DefendDown;
        if (Mission.Current.InputManager.IsGameKeyDown(MoveLeftKey))
            return Agent.MovementControlFlag.DefendLeft;
        if (Mission.Current.InputManager.IsGameKeyDown(MoveRightKey))
            return Agent.MovementControlFlag.DefendRight;

        return 0;
    }
}
