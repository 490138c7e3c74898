// Stands in for the game's TaleWorlds.InputSystem: hot key categories and the keys held.
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
    public enum InputKey
    {
        Invalid,
        W,
        A,
        S,
        D,
        RightMouseButton,
        ControllerLTrigger,
    }

    public class Key
    {
        public Key(InputKey inputKey) => InputKey = inputKey;

        public InputKey InputKey { get; }
    }

    public class GameKey
    {
        public GameKey(int id, string stringId, InputKey keyboardKey, InputKey controllerKey = InputKey.Invalid)
        {
            Id = id;
            StringId = stringId;
            KeyboardKey = new Key(keyboardKey);
            ControllerKey = new Key(controllerKey);
        }

        public int Id { get; }
        public string StringId { get; }
        public Key KeyboardKey { get; }
        public Key ControllerKey { get; }

        public bool IsDown => Input.IsKeyDown(KeyboardKey.InputKey) || Input.IsKeyDown(ControllerKey.InputKey);
    }

    public class GameKeyContext
    {
        public GameKeyContext(string id) => GameKeyCategoryId = id;

        public string GameKeyCategoryId { get; }
        public List<GameKey> RegisteredGameKeys { get; } = new List<GameKey>();
    }

    public static class HotKeyManager
    {
        private static readonly Dictionary<string, GameKeyContext> Categories = new Dictionary<string, GameKeyContext>();

        public static void RegisterCategory(GameKeyContext category) => Categories[category.GameKeyCategoryId] = category;

        public static GameKeyContext GetCategory(string id) => Categories.TryGetValue(id, out var category) ? category : null;
    }

    public static class Input
    {
        /// <summary>
        /// Keys count as held only while they are in this set, which Game fills from its keys
        /// command; the game's Input reads the keyboard and controller instead.
        /// </summary>
        public static readonly HashSet<InputKey> KeysDown = new HashSet<InputKey>();

        public static bool IsKeyDown(InputKey key) => KeysDown.Contains(key);
    }

    public interface IInputContext
    {
        bool IsGameKeyDown(int gameKey);
    }

    /// <summary>
    /// The game keys of one category, held when their keyboard or controller key is down.
    /// </summary>
    public class InputContext : IInputContext
    {
        private readonly GameKeyContext _category;

        public InputContext(GameKeyContext category) => _category = category;

        public bool IsGameKeyDown(int gameKey) => _category.RegisteredGameKeys.Exists(k => k.Id == gameKey && k.IsDown);
    }
}
