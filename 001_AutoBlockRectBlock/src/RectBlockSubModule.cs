/*
 * Harmony patches in the assembly are applied once at module load. On each application tick the
 * main agent's defend-direction bits in MovementFlags are checked, and a change to a new non-zero
 * value while wielding a two-handed sword stamps Mission.Current.CurrentTime into
 * BlockWindow.LastBlockTime. DamagePatch reads that shared static timestamp to decide whether the
 * block window is still open.
 */
using HarmonyLib;
using TaleWorlds.MountAndBlade;

namespace AutoBlockRectBlock
{
    // 共享格挡窗口时间 —— 由 RectBlockSubModule.OnApplicationTick 更新，
    // DamagePatch.Postfix 读它判断"格挡是否激活"。
    public static class BlockWindow
    {
        /// <summary>
        /// Starting far in the past keeps the 0.15 window closed until the first block is stamped.
        /// </summary>
        public static float LastBlockTime = -100f;
    }

    public class RectBlockSubModule : MBSubModuleBase
    {
        private static bool _patched = false;
        private static int  _lastDefendDir = -1;

        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            // The static flag is set only after PatchAll succeeds, so later loads skip patching
            // and a failed attempt leaves it false.
            if (_patched) return;
            try
            {
                var harmony = new Harmony("AutoBlock.RectBlock");
                harmony.PatchAll();
                _patched = true;
            }
            catch (System.Exception e) { TaleWorlds.Library.Debug.Print("AutoBlockRectBlock: patching failed: " + e); }
        }

        protected override void OnApplicationTick(float dt)
        {
            base.OnApplicationTick(dt);
            try
            {
                var player = Agent.Main;
                if (player == null || Mission.Current == null) return;

                int defDir = (int)player.MovementFlags & 31744;    // 防御方向掩码

                // 防御方向发生变化（且非无） → 重滚 BlockWindow
                if (defDir != 0 && defDir != _lastDefendDir)
                {
                    var weapon = player.WieldedWeapon;
                    if (weapon.CurrentUsageItem != null &&
                        weapon.CurrentUsageItem.WeaponClass == TaleWorlds.Core.WeaponClass.TwoHandedSword)
                    {
                        BlockWindow.LastBlockTime = Mission.Current.CurrentTime;
                    }
                }
                // This also records 0, so lowering the guard and raising the same direction again
                // counts as a change.
                _lastDefendDir = defDir;
            }
            catch { }
        }
    }
}
