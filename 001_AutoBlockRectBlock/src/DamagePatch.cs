/*
 * A Harmony postfix on the damage model's CalculateDamage runs after the original has set
 * __result. It sets that damage to zero for a missile hit on the main agent when two things hold:
 * the hit lands within 0.15 of BlockWindow.LastBlockTime, and the shot starts inside roughly 60
 * degrees of where the player looks on the horizontal plane. Any exception is swallowed, leaving
 * the original damage.
 */
using HarmonyLib;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Library;

namespace AutoBlockRectBlock
{
    [HarmonyPatch(
        typeof(TaleWorlds.MountAndBlade.ComponentInterfaces.AgentApplyDamageModel),
        "CalculateDamage")]
    public static class DamagePatch
    {
        private static void Postfix(ref AttackInformation attackInformation,
                                    ref AttackCollisionData collisionData,
                                    ref float __result)
        {
            try
            {
                if (attackInformation.VictimAgent != Agent.Main) return;
                if (!collisionData.IsMissile) return;
                if (Mission.Current == null) return;
                // With a block stamped at 10.00, a hit at 10.10 passes (0.10), while a hit at
                // 10.20 returns early (0.20).
                if (Mission.Current.CurrentTime - BlockWindow.LastBlockTime >= 0.15f) return;

                // ★ 方向性 gate：射击点 vs 玩家看向。点积 > cos(60°) → 正在格挡 → 0 伤
                var player = Agent.Main;
                if (player == null) return;

                Vec3 lookDir = player.LookDirection;
                // Dropping z before normalizing makes only the horizontal bearing count, so
                // looking up or down does not shrink the dot product.
                lookDir.z = 0;                          // 只看水平
                lookDir = lookDir.NormalizedCopy();

                Vec3 toShoot = collisionData.MissileStartingPosition
                               - attackInformation.VictimAgentPosition;
                toShoot.z = 0;
                toShoot = toShoot.NormalizedCopy();

                // Both vectors are unit length, so this is the cosine of the horizontal angle: 1
                // for a shooter dead ahead, 0 for one at 90 degrees.
                float dot = lookDir.x * toShoot.x + lookDir.y * toShoot.y;
                if (dot > 0.5f)      // 远端（射击点在玩家身前） → 挡掉
                {
                    __result = 0f;
                }
            }
            catch { }
        }
    }
}
