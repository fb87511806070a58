// Stands in for Rewired.Player: action states set by Press/Release/SetAxis (stand-in-only), its controllers and button maps.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        class State { public bool held; public int downFrame = -1; public float axis; }

        readonly Dictionary<string, State> _actions = new Dictionary<string, State>();

        internal Player() { }

        public ControllerHelper controllers { get; } = new ControllerHelper();

        State Get(string action)
        {
            if (!_actions.TryGetValue(action, out var s)) _actions[action] = s = new State();
            return s;
        }

        static bool Down(State s) { return s.held && s.downFrame == Time.frameCount; }

        public bool GetButtonDown(string actionName) { return _actions.TryGetValue(actionName, out var s) && Down(s); }
        public bool GetButton(string actionName) { return _actions.TryGetValue(actionName, out var s) && s.held; }
        public float GetAxis(string actionName) { return _actions.TryGetValue(actionName, out var s) ? s.axis : 0f; }
        public bool GetAnyButtonDown() { return _actions.Values.Any(Down); }
        public bool GetAnyButton() { return _actions.Values.Any(s => s.held); }

        // Stand-in only: the press comes from the player's first controller, which becomes the last active one.
        public void Press(string action)
        {
            var s = Get(action);
            if (!s.held) { s.held = true; s.downFrame = Time.frameCount + 1; }
            if (controllers._list.Count > 0) controllers._lastActive = controllers._list[0];
        }

        public void Release(string action) { Get(action).held = false; }
        public void SetAxis(string action, float value) { Get(action).axis = value; }

        public sealed class ControllerHelper
        {
            internal readonly List<Controller> _list = new List<Controller>();
            internal Controller _lastActive;

            public MapHelper maps { get; } = new MapHelper();
            public IList<Joystick> Joysticks => _list.OfType<Joystick>().ToList();
            public int joystickCount => Joysticks.Count;
            public Keyboard Keyboard => _list.OfType<Keyboard>().FirstOrDefault();

            public Controller GetLastActiveController() { return _lastActive; }
            /// <summary>
            /// Picks the controllerId-th controller of type T, while Rewired finds the controller
            /// whose id equals controllerId.
            /// </summary>
            public T GetController<T>(int controllerId) where T : Controller { return _list.OfType<T>().ElementAtOrDefault(controllerId); }
            /// <summary>
            /// removeFromOtherPlayers is ignored in this stub; in Rewired, true also takes the
            /// controller from every other player.
            /// </summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers) { if (!_list.Contains(controller)) _list.Add(controller); }
            public void ClearAllControllers() { _list.Clear(); _lastActive = null; }

            public sealed class MapHelper
            {
                readonly Dictionary<(Controller, int), ActionElementMap> _maps = new Dictionary<(Controller, int), ActionElementMap>();

                /// <summary>
                /// skipDisabledMaps has no effect in this stub, unlike Rewired, which then passes
                /// over disabled maps.
                /// </summary>
                public ActionElementMap GetFirstButtonMapWithAction(Controller controller, int actionId, bool skipDisabledMaps = false) { return GetFirstElementMapWithAction(controller, actionId, skipDisabledMaps); }

                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    return controller != null && _maps.TryGetValue((controller, actionId), out var m) ? m : null;
                }

                // Stand-in only: binds the action to the named element (e.g. "A", "Space") on that controller.
                public void SetMap(Controller controller, string action, string elementIdentifierName)
                {
                    _maps[(controller, ReInput.mapping.GetActionId(action))] = new ActionElementMap(elementIdentifierName);
                }
            }
        }
    }
}
