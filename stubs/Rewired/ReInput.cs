// Stands in for Rewired.ReInput (players, action ids, connected controllers); ReInput.Reset() is stand-in-only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();

        /// <summary>
        /// Nothing in this class raises these two events, and C# lets only the declaring class
        /// raise them, so handlers added here never run.
        /// </summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        // Stand-in only: forgets every player (and so their action states, controllers and maps) and the event handlers.
        public static void Reset()
        {
            players._players.Clear();
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        public sealed class PlayerHelper
        {
            internal readonly Dictionary<int, Player> _players = new Dictionary<int, Player>();
            const int SystemId = 9999999;

            public Player GetPlayer(int playerId)
            {
                if (!_players.TryGetValue(playerId, out var p)) _players[playerId] = p = new Player();
                return p;
            }

            public Player GetSystemPlayer() { return GetPlayer(SystemId); }
            public Player SystemPlayer => GetSystemPlayer();
        }

        public sealed class MappingHelper
        {
            readonly Dictionary<string, InputAction> _actions = new Dictionary<string, InputAction>();

            public InputAction GetAction(string name)
            {
                // Any name gets an action here, created with the next sequential id, where Rewired
                // gives null for a name its input manager does not define.
                if (!_actions.TryGetValue(name, out var a)) _actions[name] = a = new InputAction(_actions.Count, name);
                return a;
            }

            public int GetActionId(string name) { return GetAction(name).id; }
        }

        public sealed class ControllerHelper
        {
            readonly List<Controller> _controllers = new List<Controller> { new Keyboard() };

            public IEnumerable<Controller> Controllers => _controllers;
            public bool GetAnyButtonDown() { return players._players.Values.Any(p => p.GetAnyButtonDown()); }
        }
    }

    public class InputAction
    {
        internal InputAction(int id, string name) { this.id = id; this.name = name; }
        public int id { get; }
        public string name { get; }
    }

    public class ActionElementMap
    {
        internal ActionElementMap(string elementIdentifierName) { this.elementIdentifierName = elementIdentifierName; }
        public string elementIdentifierName { get; }
    }

    public class ControllerStatusChangedEventArgs : EventArgs { }
}
