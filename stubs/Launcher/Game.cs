// Stands in for the game: loads modules as the game does and runs one mission from typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ComponentInterfaces;
using TaleWorlds.MountAndBlade.View.MissionViews;

namespace Launcher
{
    public class Game
    {
        private static readonly Dictionary<string, InputKey> Keys = new Dictionary<string, InputKey>
        {
            ["defend"] = InputKey.RightMouseButton,
            ["forward"] = InputKey.W,
            ["back"] = InputKey.S,
            ["left"] = InputKey.A,
            ["right"] = InputKey.D,
        };

        private readonly List<MBSubModuleBase> _subModules = new List<MBSubModuleBase>();
        private readonly Team _enemyTeam = new Team();

        private readonly Mission _mission;
        private readonly MissionMainAgentController _controller = new MissionMainAgentController { MissionScreen = new MissionScreen() };
        private readonly AgentApplyDamageModel _damageModel = new AgentApplyDamageModel();

        public static void Main(string[] args)
        {
            var game = new Game();
            foreach (var moduleDir in args)
                Console.WriteLine(game.Load(moduleDir));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var output = game.Run(line);
                if (output != null) Console.WriteLine(output);
            }
        }

        /// <summary>
        /// Registers the combat hot keys and starts a mission: the player at the origin, looking along +y.
        /// </summary>
        public Game()
        {
            var combat = new GameKeyContext("CombatHotKeyCategory");
            combat.RegisteredGameKeys.AddRange(new[]
            {
                new GameKey(0, "Up", InputKey.W), new GameKey(1, "Down", InputKey.S),
                new GameKey(2, "Left", InputKey.A), new GameKey(3, "Right", InputKey.D),
                new GameKey(4, "Defend", InputKey.RightMouseButton, InputKey.ControllerLTrigger),
            });
            HotKeyManager.RegisterCategory(combat);
            Input.KeysDown.Clear();

            Mission.Current = _mission = new Mission { PlayerTeam = new Team(), InputManager = new InputContext(combat) };
            Agent.Main = new Agent { Team = _mission.PlayerTeam, LookDirection = new Vec3(0f, 1f) };
            _mission.Agents.Add(Agent.Main);
        }

        /// <summary>
        /// Loads each sub-module a module folder's SubModule.xml names, from bin/Win64_Shipping_Client, and calls its OnSubModuleLoad.
        /// </summary>
        public string Load(string moduleDir)
        {
            var module = XDocument.Load(Path.Combine(moduleDir, "SubModule.xml")).Root;
            var loaded = new List<string>();
            foreach (var subModule in module.Descendants("SubModule"))
            {
                // Only DLLName and SubModuleClassType are read from each SubModule entry, and
                // modules load in the order of the arguments; other entries of SubModule.xml, such
                // as the module's DependedModules, are not read here.
                var dll = Path.GetFullPath(Path.Combine(moduleDir, "bin", "Win64_Shipping_Client", Value(subModule, "DLLName")));
                var type = Assembly.LoadFrom(dll).GetType(Value(subModule, "SubModuleClassType"), true);
                var instance = (MBSubModuleBase)Activator.CreateInstance(type);
                // Of the MBSubModuleBase hooks, only OnSubModuleLoad is called at load and
                // OnApplicationTick on each frame, while the game also calls others, such as
                // OnBeforeInitialModuleScreenSetAsRoot and OnMissionBehaviorInitialize.
                instance.OnSubModuleLoad();
                _subModules.Add(instance);
                loaded.Add(type.FullName);
            }
            return $"loaded {Value(module, "Id")}: {string.Join(", ", loaded)}";
        }

        /// <summary>
        /// Runs one command line; returns what it prints, or null.
        /// </summary>
        public string Run(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return null;
            try
            {
                switch (words[0])
                {
                    case "enemy":
                        _mission.Agents.Add(new Agent
                        {
                            Team = _enemyTeam,
                            Position = new Vec3(Number(words[1]), Number(words[2])),
                            AttackDirection = Named<Agent.UsageDirection>("Attack", words[3]),
                            CurrentActionStage = words[4] == "none" ? Agent.ActionStage.None : Named<Agent.ActionStage>("Attack", words[4]),
                            CurrentActionProgress = Number(words[5]),
                            WieldedWeapon = new MissionWeapon(words.Length < 7 ? null : new WeaponComponentData
                            {
                                WeaponLength = (int)Number(words[6]),
                                SwingSpeed = (int)Number(words[7]),
                                ThrustSpeed = (int)Number(words[8]),
                            }),
                        });
                        return null;
                    case "clear":
                        _mission.Agents.RemoveAll(a => a != Agent.Main);
                        return null;
                    case "weapon":
                        Agent.Main.WieldedWeapon = new MissionWeapon(new WeaponComponentData { WeaponClass = Named<WeaponClass>("", words[1]) });
                        return null;
                    case "look":
                        Agent.Main.LookDirection = new Vec3(Number(words[1]), Number(words[2]), Number(words[3]));
                        return null;
                    case "keys":
                        var held = words.Skip(1).Select(k => Keys[k]).ToList();
                        Input.KeysDown.Clear();
                        Input.KeysDown.UnionWith(held);
                        return null;
                    case "aim":
                        _controller.AimedDefend = Named<Agent.MovementControlFlag>("Defend", words[1]);
                        return null;
                    case "tick":
                        return Tick(words.Length > 1 ? Number(words[1]) : 0.1f);
                    case "hit":
                        var attack = new AttackInformation { VictimAgent = Agent.Main, VictimAgentPosition = Agent.Main.Position };
                        var collision = new AttackCollisionData
                        {
                            IsMissile = words[1] == "missile" || (words[1] == "melee" ? false : throw new FormatException()),
                            MissileStartingPosition = new Vec3(Number(words[2]), Number(words[3]), Number(words[4])),
                        };
                        return string.Format(CultureInfo.InvariantCulture, "damage {0}", _damageModel.CalculateDamage(attack, collision, Number(words[5])));
                }
                return $"unknown command: {words[0]}";
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is KeyNotFoundException)
            {
                return $"bad word or number, skipped: {line}";
            }
        }

        /// <summary>
        /// One frame: the mission time advances, every module's OnApplicationTick runs, then the controller's OnPreMissionTick, and the player moves.
        /// </summary>
        private string Tick(float dt)
        {
            _mission.CurrentTime += dt;
            foreach (var subModule in _subModules)
                subModule.OnApplicationTick(dt);
            // The controller gets only OnPreMissionTick. A game mission also runs its other
            // mission behaviours each frame, which does not happen here.
            _controller.OnPreMissionTick(dt);

            // The player walks one metre a second at full input: y along where they look, x to their right.
            var player = Agent.Main;
            var forward = new Vec3(player.LookDirection.x, player.LookDirection.y).NormalizedCopy();
            var input = player.MovementInputVector;
            player.Position = new Vec3(player.Position.x + (forward.y * input.x + forward.x * input.y) * dt,
                player.Position.y + (forward.y * input.y - forward.x * input.x) * dt, player.Position.z);

            var defend = player.GetDefendMovementFlag();
            return string.Format(CultureInfo.InvariantCulture, "time {0:0.00} defend {1} look ({2:0.00}, {3:0.00}, {4:0.00}) move ({5:0.00}, {6:0.00}) at ({7:0.00}, {8:0.00})",
                _mission.CurrentTime, defend == 0 ? "none" : defend.ToString(), player.LookDirection.x, player.LookDirection.y,
                player.LookDirection.z, player.MovementInputVector.x, player.MovementInputVector.y, player.Position.x, player.Position.y);
        }

        private static float Number(string word) => float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static string Value(XElement element, string name) => element.Element(name).Attribute("value").Value;

        /// <summary>
        /// The enum value named by prefix and word, whatever the case: ("Attack", "quickready") is AttackQuickReady.
        /// </summary>
        private static T Named<T>(string prefix, string word)
        {
            if (!char.IsLetter(word[0])) throw new FormatException();
            return (T)Enum.Parse(typeof(T), prefix + word, true);
        }
    }
}
