// Stand-in for the Rewired input plug-in (an input device layer, kept plain): players read the
// actions the host presses and releases (Down and Up last the one frame after the change), the
// controllers answer the last active type, the mouse position and keyboard keys the host sets, and
// the host raises connect and disconnect events. One default map names the element of each action.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name;
        public int controllerId;
        public ControllerType controllerType;
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        { this.name = name; this.controllerId = controllerId; this.controllerType = controllerType; }
    }

    public static class ReInput
    {
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        static ReInput()
        {
            EngineHost.Resetting += () => { controllers.lastActiveControllerType = ControllerType.Keyboard; controllers.Mouse.screenPosition = Vector2.zero; };
        }

        /// The host plugs a controller in or pulls it out.
        public static void Connect(ControllerStatusChangedEventArgs args) => ControllerConnectedEvent?.Invoke(args);
        public static void Disconnect(ControllerStatusChangedEventArgs args)
        {
            ControllerPreDisconnectEvent?.Invoke(args);
            ControllerDisconnectedEvent?.Invoke(args);
        }

        public class PlayerHelper
        {
            readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();
            public Player GetPlayer(int playerId)
            {
                // Any id, even a negative one, gets a player made on the first request, whereas
                // Rewired has only the players configured for it.
                if (!byId.TryGetValue(playerId, out Player p)) byId[playerId] = p = new Player(playerId);
                return p;
            }
        }

        public class ControllerHelper
        {
            public ControllerType lastActiveControllerType = ControllerType.Keyboard;
            public readonly Mouse Mouse = new Mouse();
            public readonly Keyboard Keyboard = new Keyboard();
            public ControllerType GetLastActiveControllerType() => lastActiveControllerType;
        }
    }

    public class Controller
    {
        public ControllerType type;
        public string name;
        public Guid hardwareTypeGuid;
    }

    public class Mouse : Controller
    {
        public Vector2 screenPosition;
        public Mouse() { type = ControllerType.Mouse; name = "Mouse"; }
    }

    public class Keyboard : Controller
    {
        public Keyboard() { type = ControllerType.Keyboard; name = "Keyboard"; }
        public bool GetKey(KeyCode key) => Input.GetKey(key);
        public bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
        public bool GetKeyUp(KeyCode key) => Input.GetKeyUp(key);
    }

    public class ActionElementMap
    {
        public string actionDescriptiveName;
        public string elementIdentifierName;
        public ControllerType controllerType;
    }

    public class Player
    {
        public readonly int id;
        readonly HashSet<string> held = new HashSet<string>();
        readonly HashSet<string> pendingDown = new HashSet<string>(), pendingUp = new HashSet<string>();
        HashSet<string> down = new HashSet<string>(), up = new HashSet<string>();
        readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public readonly ControllerHelper controllers = new ControllerHelper();

        internal Player(int id)
        {
            this.id = id;
            EngineHost.FrameStarted += () =>
            {
                down = new HashSet<string>(pendingDown); up = new HashSet<string>(pendingUp);
                pendingDown.Clear(); pendingUp.Clear();
            };
            EngineHost.FrameEnded += () => { down.Clear(); up.Clear(); };
            EngineHost.Resetting += () => { held.Clear(); pendingDown.Clear(); pendingUp.Clear(); down.Clear(); up.Clear(); axes.Clear(); controllers.lastActiveController = null; };
        }

        /// The host presses or releases an action's button, or sets an axis.
        public void Press(string action) { if (held.Add(action)) pendingDown.Add(action); }
        public void Release(string action) { if (held.Remove(action)) pendingUp.Add(action); }
        public void SetAxis(string action, float value) => axes[action] = value;

        public bool GetButton(string action) => held.Contains(action);
        public bool GetButtonDown(string action) => down.Contains(action);
        public bool GetButtonUp(string action) => up.Contains(action);
        public bool GetAnyButton() => held.Count > 0;
        public float GetAxis(string action) => axes.TryGetValue(action, out float v) ? v : 0f;
        /// <summary>
        /// Raw gives the same value here, whereas Rewired's raw value skips the smoothing its
        /// digital axis simulation applies.
        /// </summary>
        public float GetAxisRaw(string action) => GetAxis(action);

        public class ControllerHelper
        {
            public Controller lastActiveController;
            public readonly MapHelper maps = new MapHelper();
            public Controller GetLastActiveController() => lastActiveController;
        }

        /// One default map: the element each action is bound to, by controller type.
        public class MapHelper
        {
            public readonly List<ActionElementMap> elementMaps = Defaults();
            static List<ActionElementMap> Defaults() => new List<ActionElementMap>
            {
                Map("Jump", "Space", ControllerType.Keyboard), Map("Interact", "E", ControllerType.Keyboard),
                Map("Shift", "Left Shift", ControllerType.Keyboard), Map("Start", "Escape", ControllerType.Keyboard),
                Map("UICancel", "Escape", ControllerType.Keyboard), Map("Toggle", "Tab", ControllerType.Keyboard),
                Map("Age", "Left Mouse Button", ControllerType.Mouse), Map("DeAge", "Right Mouse Button", ControllerType.Mouse),
                Map("Jump", "A", ControllerType.Joystick), Map("Interact", "X", ControllerType.Joystick),
                Map("Shift", "Right Trigger", ControllerType.Joystick), Map("Start", "Start", ControllerType.Joystick),
                Map("Age", "Right Shoulder", ControllerType.Joystick), Map("DeAge", "Left Shoulder", ControllerType.Joystick),
            };
            static ActionElementMap Map(string action, string element, ControllerType type)
                => new ActionElementMap { actionDescriptiveName = action, elementIdentifierName = element, controllerType = type };

            /// Puts back the default bindings of one controller type.
            public void LoadDefaultMaps(ControllerType controllerType)
            {
                elementMaps.RemoveAll(m => m.controllerType == controllerType);
                elementMaps.AddRange(Defaults().FindAll(m => m.controllerType == controllerType));
            }
            public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps)
                => elementMaps.Find(m => m.actionDescriptiveName == actionName);
            public int GetElementMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps, List<ActionElementMap> results)
            {
                results.Clear();
                results.AddRange(elementMaps.FindAll(m => m.actionDescriptiveName == actionName && m.controllerType == controllerType));
                return results.Count;
            }
        }
    }
}
