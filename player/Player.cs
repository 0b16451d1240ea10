// The start: what a person does with the game, typed as commands (see README).
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Player
    {
        public const float FrameTime = 0.02f;

        // Clicks the active button, or flips the active toggle, of that object name.
        public static string Click(string name)
        {
            GameObject go = Active().LastOrDefault(o => o.name == name && (o.GetComponent<Button>() != null || o.GetComponent<Toggle>() != null));
            if (go == null)
            {
                return "no active button or toggle " + name;
            }
            Button button = go.GetComponent<Button>();
            if (button != null)
            {
                if (!button.interactable)
                {
                    return name + " is not interactable";
                }
                button.onClick.Invoke();
                return "clicked " + name;
            }
            Toggle toggle = go.GetComponent<Toggle>();
            toggle.isOn = !toggle.isOn;
            return name + " is " + (toggle.isOn ? "on" : "off");
        }

        public static string Type(string name, string text)
        {
            InputField field = Active().Select(o => o.GetComponent<InputField>()).LastOrDefault(f => f != null && f.name == name);
            if (field == null)
            {
                return "no active input field " + name;
            }
            field.text = text;
            field.onEndEdit.Invoke(text);
            return "typed into " + name;
        }

        // The scene, the open popups, and the active buttons, toggles, texts and input fields.
        public static string Show()
        {
            StringBuilder text = new StringBuilder("scene " + Engine.ActiveScene + "\n");
            foreach (GameObject go in Active())
            {
                string kind = go.GetComponent<BasePopup>() != null ? "popup"
                    : go.GetComponent<Button>() != null ? "button"
                    : go.GetComponent<Toggle>() != null ? "toggle " + (go.GetComponent<Toggle>().isOn ? "on" : "off")
                    : go.GetComponent<InputField>() != null ? "input \"" + go.GetComponent<InputField>().text + "\""
                    : go.GetComponent<Text>() != null && go.GetComponent<Text>().text != "" ? "text \"" + go.GetComponent<Text>().text + "\""
                    : null;
                if (kind != null)
                {
                    text.Append("  ").Append(kind).Append(' ').Append(go.name).Append('\n');
                }
            }
            return text.ToString().TrimEnd();
        }

        private static GameObject[] Active()
        {
            return UnityEngine.Object.FindObjectsOfType<GameObject>();
        }
    }
}
