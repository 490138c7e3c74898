// Stands in for the game's TaleWorlds.MountAndBlade.View.MissionViews: the player's controller.
using System.Runtime.CompilerServices;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade.View.MissionViews
{
    public class MissionScreen
    {
    }

    public class MissionMainAgentController
    {
        public MissionScreen MissionScreen { get; set; }

        /// <summary>
        /// The direction the player's own block takes; the game takes it from the mouse.
        /// </summary>
        public Agent.MovementControlFlag AimedDefend { get; set; } = Agent.MovementControlFlag.DefendUp;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPreMissionTick(float dt) => ControlTick();

        /// <summary>
        /// Turns the keys held into the player's movement input and defend flags: the aimed direction while defend is
        /// held, none otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ControlTick()
        {
            var agent = Agent.Main;
            if (agent == null) return;
            var defend = HotKeyManager.GetCategory("CombatHotKeyCategory")?.RegisteredGameKeys.Find(k => k.StringId == "Defend");
            var keys = Mission.Current.InputManager;
            agent.MovementInputVector = new Vec2((keys.IsGameKeyDown(3) ? 1f : 0f) - (keys.IsGameKeyDown(2) ? 1f : 0f),
                (keys.IsGameKeyDown(0) ? 1f : 0f) - (keys.IsGameKeyDown(1) ? 1f : 0f));
            agent.MovementFlags = agent.MovementFlags & ~Agent.DefendFlags | (defend != null && defend.IsDown ? AimedDefend : 0);
        }
    }
}
