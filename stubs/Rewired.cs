// Stand-in for Rewired (ReInput, Player, its controller maps; namespace Rewired.UI.ControlMapper) and
// the host-side input table that it and the legacy UnityEngine.Input stand-in both read. No devices.
//
// Host-side API (StandIn.HostInput):
//   HostInput.SetButton(name, held)  holds or releases a button: a Rewired action ("Jump", "Confirm")
//                                    or a legacy key/button name ("UpArrow", "Player1Jump").
//   HostInput.SetAxis(name, value)   sets an axis ("SelectVertical", "Player1Horizontal"); 0 when never set.
//   HostInput.ReleaseAll()           releases every button and sets every axis to 0.
//   HostInput.Reset()                ReleaseAll, forgets the last frame's buttons, every Rewired player
//                                    and the map categories they had enabled.
//   HostInput.BeginFrame()           (internal) the engine loop calls it at the start of every frame.
// What the host sets becomes visible at the next BeginFrame and stays the same for that whole frame.
// GetButtonDown is true on the first frame a button is held, GetButtonUp on the first frame after it
// was released.
//
// Rewired rules:
// - ReInput.players.GetPlayer(name) makes the player on first use; every player reads the one table.
// - Which actions belong to which map category is read from Resources "Input/ActionCategories"
//   (src/Resources/Input/ActionCategories.json: { "Category": ["Action", ...], ... }).
// - Every category starts disabled: src enables them only through InputManager.InputMode
//   (SetAllMapsEnabled(false), then SetMapsEnabled(true, category)); nothing is enabled at start.
// - An action answers (button held, axis value) only while a category that holds it is enabled;
//   otherwise it reads as released and 0. An action or category missing from the file throws.
// - Legacy UnityEngine.Input reads the table directly, with no categories.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace StandIn
{
    /// <summary>
    /// The host-set buttons and axes, and their state for the current frame.
    /// </summary>
    public static class HostInput
    {
        private static readonly HashSet<string> _hostButtons = new HashSet<string>(StringComparer.Ordinal);
        private static readonly Dictionary<string, float> _hostAxes = new Dictionary<string, float>(StringComparer.Ordinal);
        private static HashSet<string> _frameButtons = new HashSet<string>(StringComparer.Ordinal);
        private static HashSet<string> _previousButtons = new HashSet<string>(StringComparer.Ordinal);
        private static Dictionary<string, float> _frameAxes = new Dictionary<string, float>(StringComparer.Ordinal);

        public static void SetButton(string name, bool held)
        {
            if (held)
            {
                _hostButtons.Add(name);
            }
            else
            {
                _hostButtons.Remove(name);
            }
        }

        public static void SetAxis(string name, float value)
        {
            _hostAxes[name] = value;
        }

        public static void ReleaseAll()
        {
            _hostButtons.Clear();
            _hostAxes.Clear();
        }

        public static void Reset()
        {
            ReleaseAll();
            _frameButtons.Clear();
            _previousButtons.Clear();
            _frameAxes.Clear();
            Rewired.ReInput.ResetPlayers();
        }

        /// <summary>
        /// Takes the host's table as this frame's state; the old frame state becomes the previous one.
        /// </summary>
        internal static void BeginFrame()
        {
            _previousButtons = _frameButtons;
            _frameButtons = new HashSet<string>(_hostButtons, StringComparer.Ordinal);
            _frameAxes = new Dictionary<string, float>(_hostAxes, StringComparer.Ordinal);
        }

        internal static bool IsHeld(string name)
        {
            return _frameButtons.Contains(name);
        }

        internal static bool IsDown(string name)
        {
            return _frameButtons.Contains(name) && !_previousButtons.Contains(name);
        }

        internal static bool IsUp(string name)
        {
            return !_frameButtons.Contains(name) && _previousButtons.Contains(name);
        }

        internal static float Axis(string name)
        {
            return _frameAxes.TryGetValue(name, out float value) ? value : 0f;
        }
    }
}

namespace Rewired
{
    public static class ReInput
    {
        public static PlayerManager players { get; } = new PlayerManager();

        private static Dictionary<string, List<string>> _categories;
        private static Dictionary<string, HashSet<string>> _categoriesOfAction;

        internal static void ResetPlayers()
        {
            players.Clear();
        }

        /// <summary>
        /// Category name → its actions, read once from Resources "Input/ActionCategories".
        /// </summary>
        internal static Dictionary<string, List<string>> Categories
        {
            get
            {
                if (_categories == null)
                {
                    LoadCategories();
                }
                return _categories;
            }
        }

        internal static HashSet<string> CategoriesOf(string action)
        {
            if (_categoriesOfAction == null)
            {
                LoadCategories();
            }
            if (!_categoriesOfAction.TryGetValue(action, out HashSet<string> categories))
            {
                throw new ArgumentException("Rewired stand-in: action '" + action
                    + "' is in no category of Resources/Input/ActionCategories.json");
            }
            return categories;
        }

        private static void LoadCategories()
        {
            TextAsset asset = Resources.Load<TextAsset>("Input/ActionCategories");
            if (asset == null)
            {
                throw new InvalidOperationException("Rewired stand-in: Resources/Input/ActionCategories.json not found");
            }
            var categories = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(asset.text);
            var categoriesOfAction = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
            foreach (var pair in categories)
            {
                foreach (string action in pair.Value)
                {
                    if (!categoriesOfAction.TryGetValue(action, out HashSet<string> set))
                    {
                        set = new HashSet<string>(StringComparer.Ordinal);
                        categoriesOfAction[action] = set;
                    }
                    set.Add(pair.Key);
                }
            }
            _categories = categories;
            _categoriesOfAction = categoriesOfAction;
        }
    }

    public sealed class PlayerManager
    {
        private readonly Dictionary<string, Player> _players = new Dictionary<string, Player>(StringComparer.Ordinal);

        public Player GetPlayer(string name)
        {
            if (!_players.TryGetValue(name, out Player player))
            {
                player = new Player();
                _players[name] = player;
            }
            return player;
        }

        internal void Clear()
        {
            _players.Clear();
        }
    }

    public sealed class Player
    {
        private readonly HashSet<string> _enabledCategories = new HashSet<string>(StringComparer.Ordinal);

        internal Player()
        {
            controllers = new ControllerHelper(this);
        }

        public ControllerHelper controllers { get; }

        public bool GetButtonDown(string actionName)
        {
            return Answers(actionName) && StandIn.HostInput.IsDown(actionName);
        }

        public bool GetButtonUp(string actionName)
        {
            return Answers(actionName) && StandIn.HostInput.IsUp(actionName);
        }

        public float GetAxis(string actionName)
        {
            return Answers(actionName) ? StandIn.HostInput.Axis(actionName) : 0f;
        }

        internal void SetCategoryEnabled(bool state, string categoryName)
        {
            if (!ReInput.Categories.ContainsKey(categoryName))
            {
                throw new ArgumentException("Rewired stand-in: map category '" + categoryName
                    + "' is not in Resources/Input/ActionCategories.json");
            }
            if (state)
            {
                _enabledCategories.Add(categoryName);
            }
            else
            {
                _enabledCategories.Remove(categoryName);
            }
        }

        internal void SetAllCategoriesEnabled(bool state)
        {
            _enabledCategories.Clear();
            if (state)
            {
                _enabledCategories.UnionWith(ReInput.Categories.Keys);
            }
        }

        private bool Answers(string actionName)
        {
            return ReInput.CategoriesOf(actionName).Overlaps(_enabledCategories);
        }
    }

    public sealed class ControllerHelper
    {
        internal ControllerHelper(Player player)
        {
            maps = new MapHelper(player);
        }

        public MapHelper maps { get; }
    }

    public sealed class MapHelper
    {
        private readonly Player _player;

        internal MapHelper(Player player)
        {
            _player = player;
        }

        public void SetMapsEnabled(bool state, string categoryName)
        {
            _player.SetCategoryEnabled(state, categoryName);
        }

        public void SetAllMapsEnabled(bool state)
        {
            _player.SetAllCategoriesEnabled(state);
        }
    }
}

namespace Rewired.UI.ControlMapper
{
    /// <summary>
    /// src only imports this namespace (OptionSettings.cs); a namespace needs a type to exist in an
    /// assembly, so this empty one stands for it.
    /// </summary>
    public sealed class ControlMapper
    {
    }
}
