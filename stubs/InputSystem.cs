// Plain stand-in for the input system and the keyboard, which are not here: the actions asset read
// from its JSON, the actions' values, and PlayerInput, which sends "On" plus an action's name to the
// scripts of its object. The host plays the device through Press and SetValue.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset
    {
        public List<InputActionMap> maps { get; set; }
        internal InputActionMap current;
        internal bool active = true;

        public static InputActionAsset FromJson(string json)
        {
            var asset = JsonSerializer.Deserialize<InputActionAsset>(json);
            foreach (InputActionMap map in asset.maps)
            {
                map.asset = asset;
                foreach (InputAction action in map.actions) action.map = map;
            }
            asset.current = asset.maps[0];
            return asset;
        }

        /// <summary>The action of that name, looked for in the current map first.</summary>
        public InputAction this[string actionName] => maps.OrderBy(m => m != current).SelectMany(m => m.actions).First(a => a.name == actionName);
    }

    public class InputActionMap
    {
        public string name { get; set; }
        public List<InputAction> actions { get; set; }
        internal InputActionAsset asset;
        internal bool enabled => asset.active && asset.current == this;
    }

    public class InputAction
    {
        public string name { get; set; }
        public string interactions { get; set; }
        internal InputActionMap map;
        internal object value;

        /// <summary>Whether the asset asks for the release to be reported as well as the press.</summary>
        internal bool reportsRelease => interactions.Contains("behavior=2");

        public T ReadValue<T>() where T : struct => map.enabled && value is T v ? v : default;
        public bool IsPressed() => map.enabled && value is true;
    }

    public class InputValue
    {
        public bool isPressed { get; }
        internal InputValue(bool isPressed) => this.isPressed = isPressed;
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public InputActionMap currentActionMap => actions.current;

        public void SwitchCurrentActionMap(string mapNameOrId) => actions.current = actions.maps.First(m => m.name == mapNameOrId);
        public void DeactivateInput() => actions.active = false;

        /// <summary>The device: a button of the action goes down or up.</summary>
        public void Press(string actionName, bool down)
        {
            Hold(actionName, down);
            InputAction action = currentActionMap.actions.FirstOrDefault(a => a.name == actionName);
            if (action != null && action.map.enabled && (down || action.reportsRelease)) gameObject.SendMessage("On" + actionName, new InputValue(down));
        }

        /// <summary>The device: a stick or keys set a value action, such as Move.</summary>
        public void SetValue(string actionName, Vector2 value) => Hold(actionName, value);

        /// <summary>The control bound to the action holds the value, in every map that has the action.</summary>
        void Hold(string actionName, object value)
        {
            foreach (InputAction a in actions.maps.SelectMany(m => m.actions).Where(a => a.name == actionName)) a.value = value;
        }
    }
}
