/*
 * Holds the state and helpers that all blocking modes share. During the control tick, the mode
 * Prefix methods write BlockDirection, DodgeVec and LookDirVec. During the pre-mission tick, the
 * mode Postfix methods and OnPreMissionTickPatch read them, so these static properties carry one
 * tick's decision between the two hooks. The helpers find the enemy to react to, read the Defend
 * key binding, and turn an enemy's attack into a dodge input or a look direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoBlockMod.Utils;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace AutoBlockMod.Mods.AutoBlocker;

public static class AutoBlockerBase
{
    /// <summary>
    /// Zero means no direction. Modes that reset it every tick depend on this so that the block
    /// drops when no enemy is attacking.
    /// </summary>
    public static Agent.MovementControlFlag BlockDirection { get; set; }
    public static Vec2 DodgeVec { get; set; }
    public static Vec3 LookDirVec { get; set; }

    /// <summary>
    /// Maps an attack direction to the defend flag the modes set; left and right are crossed over,
    /// up and down are not. Any unlisted direction yields 0 through TryGetValue at the call sites.
    /// </summary>
    public static readonly Dictionary<Agent.UsageDirection, Agent.MovementControlFlag> AttackToBlockDir = new()
    {
        { Agent.UsageDirection.AttackUp, Agent.MovementControlFlag.DefendUp },
        { Agent.UsageDirection.AttackDown, Agent.MovementControlFlag.DefendDown },
        { Agent.UsageDirection.AttackLeft, Agent.MovementControlFlag.DefendRight },
        { Agent.UsageDirection.AttackRight, Agent.MovementControlFlag.DefendLeft },
    };

    private static TaleWorlds.InputSystem.GameKey? GetPlayerDefendKey()
    {
        return TaleWorlds.InputSystem.HotKeyManager.GetCategory("CombatHotKeyCategory")
            .RegisteredGameKeys
            .FirstOrDefault(gk => gk?.StringId == "Defend");
    }

    /// <summary>
    /// Checks both the keyboard and the controller binding of the Defend game key. If no key with
    /// that id is registered it reports not pressed, and then the modes that require the key do
    /// nothing.
    /// </summary>
    public static bool IsDefendKeyDown()
    {
        var key = GetPlayerDefendKey();
        if (key is null) return false;
        return TaleWorlds.InputSystem.Input.IsKeyDown(key.KeyboardKey.InputKey) ||
               TaleWorlds.InputSystem.Input.IsKeyDown(key.ControllerKey.InputKey);
    }

    /// <summary>
    /// Returns null outside a mission or without a player team. Only enemies within AutoBlockRange,
    /// inside the view cone and in the attack release stage are candidates. The candidate furthest
    /// into its action wins, and on a tie the one found first stays.
    /// </summary>
    public static Agent? GetFocusEnemy()
    {
        if (Agent.Main is null || Mission.Current?.PlayerTeam is null)
            return null;

        var settings = Settings.Instance;
        var nearbyEnemies = Mission.Current.GetNearbyEnemyAgents(Agent.Main.Position.AsVec2, settings.AutoBlockRange, Mission.Current.PlayerTeam, new MBList<Agent>());

        Agent? focusEnemy = null;

        foreach (var agent in nearbyEnemies)
        {
            // The normalized offset is projected onto the look direction, then compared with
            // cos(AutoBlockAngle). With the default 25, the limit is about 0.906.
            var relativeDirection = Vec3.DotProduct(Agent.Main.LookDirection, (agent.Position - Agent.Main.Position).NormalizedCopy());
            var limit = (float)Math.Cos(settings.AutoBlockAngle * Math.PI / 180); // Degrees to radians, then cos
            if (relativeDirection < limit) continue;

            // IsAttacking matches only the release stage, so an enemy still readying a swing is
            // never chosen.
            if (agent.GetCurrentActionStage(1).IsAttacking())
            {
                if (focusEnemy is null)
                {
                    focusEnemy = agent;
                }
                else
                {
                    var newEnemyPercent = agent.GetCurrentActionProgress(1);
                    var currentEnemyPercent = focusEnemy.GetCurrentActionProgress(1);

                    if (newEnemyPercent > currentEnemyPercent)
                        focusEnemy = agent;
                }
            }
        }

        return focusEnemy;
    }

    /// <summary>
    /// Builds a movement input away from the attack, capped at magnitude 1, or zero when an agent
    /// is missing or the target is unarmed. Example: distance 1, WeaponLength 100 (giving 1), swing
    /// speed 90 and progress 0.5 give distance influence max(0.5, 2-1)=1, speed factor 0.9 and
    /// progress factor max(0.4, 1)=1, so the magnitude is 0.9.
    /// </summary>
    public static Vec2 DodgeBasedOnAttackDirection(Agent target)
    {
        if (Agent.Main is null || target is null)
            return Vec2.Zero;

        var weapon = target.WieldedWeapon;
        if (weapon.IsEmpty)
            return Vec2.Zero;

        var direction = target.AttackDirection;
        var distance = Agent.Main.Position.Distance(target.Position);
        var weaponLength = weapon.CurrentUsageItem.WeaponLength / 100f;
        var progress = target.GetCurrentActionProgress(1);

        var speed = direction == Agent.UsageDirection.AttackDown
            ? weapon.CurrentUsageItem.ThrustSpeed
            : weapon.CurrentUsageItem.SwingSpeed;

        var distanceInfluence = Math.Max(0.5f, 2f - (distance / weaponLength));
        var speedFactor = speed / 100f;
        var progressFactor = Math.Max(0.4f, progress * 2);

        var dodgeMagnitude = Math.Min(1f, distanceInfluence * speedFactor * progressFactor);

        switch (direction)
        {
            case Agent.UsageDirection.AttackLeft: return new Vec2(-dodgeMagnitude, dodgeMagnitude);
            case Agent.UsageDirection.AttackRight: return new Vec2(dodgeMagnitude, dodgeMagnitude);
            case Agent.UsageDirection.AttackUp: return new Vec2(0, -dodgeMagnitude);
            case Agent.UsageDirection.AttackDown: return new Vec2(dodgeMagnitude, 0);
            default: return Vec2.Zero;
        }
    }

    /// <summary>
    /// Returns the unit vector from the player to the target, offset by 0.15/distance: side attacks
    /// rotate it in the X-Y plane by that many radians, and vertical attacks shift its Z component.
    /// Example: at distance 3 the offset is 0.05.
    /// </summary>
    public static Vec3 RotateBodyTowardsTarget(Agent target)
    {
        if (Agent.Main is null || target is null)
            return Vec3.Zero;

        var playerPosition = Agent.Main.Position;
        var targetPosition = target.Position;
        var attackDirection = target.AttackDirection;

        var directionToTarget = targetPosition - playerPosition;
        var normalizedDirection = directionToTarget.NormalizedCopy();

        var distance = Agent.Main.Position.Distance(target.Position);
        var rotationFactor = 0.15f / distance;

        switch (attackDirection)
        {
            case Agent.UsageDirection.AttackLeft:
                {
                    var angle = -rotationFactor;
                    // Rotates X and Y with the usual cos/sin formula and leaves Z as it is, so the
                    // length stays 1 and no renormalizing is needed, unlike the up and down cases.
                    return new Vec3(
                        normalizedDirection.X * (float)Math.Cos(angle) - normalizedDirection.Y * (float)Math.Sin(angle),
                        normalizedDirection.X * (float)Math.Sin(angle) + normalizedDirection.Y * (float)Math.Cos(angle),
                        normalizedDirection.Z,
                        -1
                        );
                }
            case Agent.UsageDirection.AttackRight:
                {
                    var angle = rotationFactor;
                    return new Vec3(
                        normalizedDirection.X * (float)Math.Cos(angle) - normalizedDirection.Y * (float)Math.Sin(angle),
                        normalizedDirection.X * (float)Math.Sin(angle) + normalizedDirection.Y * (float)Math.Cos(angle),
                        normalizedDirection.Z,
                        -1
                        );
                }
            case Agent.UsageDirection.AttackUp:
                // Adding to Z changes the vector's length, so the result is normalized again.
                return new Vec3(normalizedDirection.X, normalizedDirection.Y, normalizedDirection.Z + rotationFactor, -1).NormalizedCopy();
            case Agent.UsageDirection.AttackDown:
                return new Vec3(normalizedDirection.X, normalizedDirection.Y, normalizedDirection.Z - rotationFactor, -1).NormalizedCopy();
            default:
                return normalizedDirection;
        }
    }

    /// <summary>
    /// Turns distance and the attacker's weapon speed into a timing value, or 0.25 for an unarmed
    /// attacker. Example: distance 3 and speed 100 give 0.4 × 2 × 1 = 0.8, minus (20/1000 + 0.02 =
    /// 0.04), which is 0.76.
    /// </summary>
    public static float GetBlockTiming(Agent target)
    {
        var distance = Agent.Main.Position.Distance(target.Position);
        var weapon = target.WieldedWeapon;

        if (weapon.IsEmpty)
            return 0.25f;

        var attackSpeed = target.AttackDirection == Agent.UsageDirection.AttackDown
            ? weapon.CurrentUsageItem.ThrustSpeed
            : weapon.CurrentUsageItem.SwingSpeed;

        var distanceTime = distance / 1.5f;
        var speedFactor = 100f / attackSpeed;

        var baseBlockTime = 0.4f * distanceTime * speedFactor;
        var minBlockTime = (attackSpeed - 80f) / 1000f + 0.02f;

        return baseBlockTime - minBlockTime;
    }
}
