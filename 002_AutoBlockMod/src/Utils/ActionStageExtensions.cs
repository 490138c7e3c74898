/*
 * Classifies an agent's action stage: IsAttacking is true only while an attack is being released,
 * and IsAttack also includes the two ready stages.
 */
using TaleWorlds.MountAndBlade;

namespace AutoBlockMod.Utils
{
    public static class ActionStageExtensions
    {
        public static bool IsAttacking(this Agent.ActionStage stage) => stage == Agent.ActionStage.AttackRelease;
        public static bool IsAttack(this Agent.ActionStage stage) => stage == Agent.ActionStage.AttackReady || stage == Agent.ActionStage.AttackQuickReady || stage == Agent.ActionStage.AttackRelease;
    }
}
