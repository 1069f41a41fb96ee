// Stand-in for the Rewired input library (Rewired, Rewired.Integration.UnityUI, Rewired.UI.ControlMapper, …):
// no controller is attached, every action reads as not pressed and every axis as 0, no maps are loaded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }
    public enum ControllerElementType { Axis, Button }

    public static partial class ReInput
    {
        /// <summary>
        /// This is fixed at true here. Rewired reports ready only once its Input Manager has
        /// initialized.
        /// </summary>
        public static bool isReady => true;
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static TimeHelper time { get; } = new TimeHelper();
        public static ConfigHelper configuration { get; } = new ConfigHelper();
        /// <summary>
        /// Neither event is ever raised in this stub. Rewired raises them when a joystick connects
        /// or disconnects.
        /// </summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public partial class PlayerHelper
        {
            readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();
            public Player GetPlayer(int playerId)
            {
                // Any id gets a Player, made on its first request and reused after that. Rewired
                // only returns players set up in its Input Manager.
                lock (byId) { if (!byId.TryGetValue(playerId, out Player p)) byId[playerId] = p = new Player(playerId); return p; }
            }
        }

        public partial class ControllerHelper
        {
            internal readonly Mouse mouse = new Mouse();
            internal readonly Keyboard keyboard = new Keyboard();
            public IList<Joystick> Joysticks { get; } = Array.AsReadOnly(new Joystick[0]);
            public int joystickCount => Joysticks.Count;
            public Mouse Mouse => mouse;
            public Keyboard Keyboard => keyboard;
            public Joystick GetJoystick(int joystickId) { foreach (Joystick j in Joysticks) if (j.id == joystickId) return j; return null; }
            public IList<T> GetControllerTemplates<T>() => new List<T>();
        }

        public partial class TimeHelper { public float unscaledTime => Time.unscaledTime; }
        public partial class ConfigHelper { public bool autoAssignJoysticks { get; set; } }
    }

    public partial class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        { this.name = name; this.controllerId = controllerId; this.controllerType = controllerType; }
        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }

    public partial class Player
    {
        internal Player(int id) { this.id = id; controllers = new ControllerHelper(); }
        public int id { get; }
        public ControllerHelper controllers { get; }

        public float GetAxis(int actionId) => 0f;
        public bool GetButton(int actionId) => false;
        public bool GetButtonDown(int actionId) => false;
        public bool GetButtonUp(int actionId) => false;
        public double GetButtonTimePressed(int actionId) => 0.0;
        public double GetButtonTimeUnpressed(int actionId) => 0.0;

        public partial class ControllerHelper
        {
            readonly List<Joystick> joysticks = new List<Joystick>();
            public IList<Joystick> Joysticks => joysticks.AsReadOnly();
            public int joystickCount => joysticks.Count;
            public Mouse Mouse => ReInput.controllers.mouse;
            public Keyboard Keyboard => ReInput.controllers.keyboard;
            public MapHelper maps { get; } = new MapHelper();
            /// <summary>
            /// Only joysticks are kept, and removeFromOtherPlayers is ignored, so one joystick can
            /// belong to several players. Rewired removes it from the other players when that flag
            /// is true.
            /// </summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers) { if (controller is Joystick j && !joysticks.Contains(j)) joysticks.Add(j); }
            public bool ContainsController(Controller controller) => controller is Joystick j && joysticks.Contains(j);

            // No map data exists: nothing is bound, so no element map is found and none loads.
            public partial class MapHelper
            {
                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps) => null;
                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps) => null;
                public void SetMapsEnabled(bool state, int categoryId) { }
                public void RemoveMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) { }
                public bool LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName, bool startEnabled) => false;
            }
        }
    }

    public partial class ActionElementMap
    {
        public string elementIdentifierName { get; internal set; } = "";
        public ControllerElementType elementType { get; internal set; }
    }

    public abstract partial class Controller
    {
        public int id { get; internal set; }
        public string name { get; internal set; } = "";
        public IList<Axis> Axes { get; }
        protected Controller(int axisCount) { var a = new Axis[axisCount]; for (int i = 0; i < axisCount; i++) a[i] = new Axis(); Axes = Array.AsReadOnly(a); }
        public float GetLastTimeAnyButtonPressed() => 0f;
        public float GetLastTimeAnyElementChanged(bool includeAxes) => 0f;

        public partial class Axis { public float value => 0f; }
    }

    public partial class Keyboard : Controller { internal Keyboard() : base(0) { name = "Keyboard"; } }

    public partial class Mouse : Controller
    {
        internal Mouse() : base(3) { name = "Mouse"; }
        public Vector2 screenPosition => Input.mousePosition;
        public float GetAxisRaw(int axisIndex) => 0f;
        public float GetAxisTimeActive(int axisIndex) => 0f;
    }

    public partial class Joystick : Controller
    {
        internal Joystick(int id, string name, int axisCount) : base(axisCount) { this.id = id; this.name = name; }
        public int axisCount => Axes.Count;
        public bool supportsVibration => false;
        public float GetAxis(int axisIndex) => 0f;
        /// <summary>
        /// This is always null here, so a DualShock 4 light colour is never set. Rewired returns
        /// the extension when the controller has one.
        /// </summary>
        public T GetExtension<T>() where T : class => null;
        public void SetVibration(float leftMotorLevel, float rightMotorLevel) { }
        public void StopVibration() { }
    }

    // The game names it as ControllerExtensions.DualShock4Extension with only `using Rewired;`.
    public static partial class ControllerExtensions
    {
        public partial class DualShock4Extension { public void SetLightColor(Color color) { } }
    }

    public interface IControllerTemplateButton { bool value { get; } bool justPressed { get; } }
    public interface IControllerTemplateDPad { IControllerTemplateButton down { get; } }
    public interface IControllerTemplateThumbStick { IControllerTemplateButton press { get; } }

    public partial interface IGamepadTemplate
    {
        IControllerTemplateButton actionBottomRow1 { get; }
        IControllerTemplateButton actionBottomRow2 { get; }
        IControllerTemplateButton actionTopRow1 { get; }
        IControllerTemplateButton actionTopRow2 { get; }
        IControllerTemplateButton center1 { get; }
        IControllerTemplateButton center2 { get; }
        IControllerTemplateDPad dPad { get; }
        IControllerTemplateThumbStick rightStick { get; }
    }
}


namespace Rewired.Integration.UnityUI
{
    public partial class RewiredStandaloneInputModule : MonoBehaviour
    {
        public bool UseAllRewiredGamePlayers { get; set; }
        public int[] RewiredPlayerIds { get; set; } = new int[0];
    }
}

namespace Rewired.UI.ControlMapper
{
    // The remapping window: opens when it wakes (as the game's prefab does), closes on request.
    public partial class ControlMapper : MonoBehaviour
    {
        public bool openOnStart = true;
        public bool isOpen { get; private set; }
        public event Action ScreenOpenedEvent;
        public event Action ScreenClosedEvent;

        void Awake() { if (openOnStart) Open(); }

        public void Open()
        {
            if (isOpen) return;
            isOpen = true;
            ScreenOpenedEvent?.Invoke();
        }

        /// <summary>
        /// The save flag is ignored. Rewired's ControlMapper saves the changed maps through its
        /// user data store when the flag is true.
        /// </summary>
        public void Close(bool save)
        {
            if (!isOpen) return;
            isOpen = false;
            ScreenClosedEvent?.Invoke();
        }
    }
}

// Namespaces the game only imports.
namespace Rewired.ComponentControls.Effects { public static class NamespacePlaceholder { } }
namespace Rewired.Data { public static class NamespacePlaceholder { } }
namespace Rewired.Demos { public static class NamespacePlaceholder { } }
namespace RewiredConsts { public static class NamespacePlaceholder { } }
