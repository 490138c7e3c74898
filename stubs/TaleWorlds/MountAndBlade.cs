// Stands in for the game's TaleWorlds.MountAndBlade: sub-modules, agents, the mission and its damage model.
using System;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnApplicationTick(float dt)
        {
        }
    }

    public class Team
    {
    }

    public class Agent
    {
        [Flags]
        public enum MovementControlFlag
        {
            DefendUp = 1 << 10,
            DefendRight = 1 << 11,
            DefendDown = 1 << 12,
            DefendLeft = 1 << 13,
        }

        public enum UsageDirection
        {
            AttackUp,
            AttackDown,
            AttackLeft,
            AttackRight,
        }

        public enum ActionStage
        {
            None,
            AttackReady,
            AttackQuickReady,
            AttackRelease,
        }

        internal const MovementControlFlag DefendFlags = MovementControlFlag.DefendUp | MovementControlFlag.DefendRight
            | MovementControlFlag.DefendDown | MovementControlFlag.DefendLeft;

        public static Agent Main { get; set; }

        public Team Team { get; set; }
        public Vec3 Position { get; set; }
        public Vec3 LookDirection { get; set; }
        public MovementControlFlag MovementFlags { get; set; }
        public Vec2 MovementInputVector { get; set; }
        public MissionWeapon WieldedWeapon { get; set; }
        public UsageDirection AttackDirection { get; set; }
        public ActionStage CurrentActionStage { get; set; }
        public float CurrentActionProgress { get; set; }

        /// <summary>
        /// The channel is ignored, so every channel gives the one stage and progress set on the
        /// agent; the game keeps a separate action for each channel.
        /// </summary>
        public ActionStage GetCurrentActionStage(int channel) => CurrentActionStage;
        public float GetCurrentActionProgress(int channel) => CurrentActionProgress;
        public MovementControlFlag GetDefendMovementFlag() => MovementFlags & DefendFlags;
    }

    public class Mission
    {
        public static Mission Current { get; set; }

        public float CurrentTime { get; set; }
        public Team PlayerTeam { get; set; }
        public IInputContext InputManager { get; set; }
        public MBList<Agent> Agents { get; } = new MBList<Agent>();

        /// <summary>
        /// Adds to the list the agents not of the team within radius of center, on the ground plane.
        /// </summary>
        public MBList<Agent> GetNearbyEnemyAgents(Vec2 center, float radius, Team team, MBList<Agent> list)
        {
            list.AddRange(Agents.FindAll(a => a.Team != team && a.Position.Distance(new Vec3(center.x, center.y, a.Position.z)) <= radius));
            return list;
        }
    }

    public struct AttackInformation
    {
        public Agent VictimAgent { get; set; }
        public Vec3 VictimAgentPosition { get; set; }
    }

    public struct AttackCollisionData
    {
        public bool IsMissile { get; set; }
        public Vec3 MissileStartingPosition { get; set; }
    }
}

namespace TaleWorlds.MountAndBlade.ComponentInterfaces
{
    public class AgentApplyDamageModel
    {
        /// <summary>
        /// The damage a hit does: here the base damage as it comes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual float CalculateDamage(AttackInformation attackInformation, AttackCollisionData collisionData, float baseDamage) => baseDamage;
    }
}
