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
                // As the event system does, an exception in a listener is logged.
                try
                {
                    button.onClick.Invoke();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                }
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

        // A finger on the screen: pressed at the first point, moved through the others and lifted at
        // the last, one frame each.
        public static Action[] Touch(Vector3[] points)
        {
            return new Action[] { () => Input.Press(points[0]) }
                .Concat(points.Skip(1).Select(point => (Action)(() => Input.Move(point))))
                .Concat(new Action[] { Input.Lift }).ToArray();
        }

        // Stands for what physics would do to a slammed stack: the top caps still in play land face up.
        public static string Flip(int count)
        {
            if (PogsManager.Instance == null || PogsSpawner.Instance == null)
            {
                return "no stack";
            }
            Transform[] caps = PogsManager.Instance.pogsInPlay().Select(cap => cap.transform).OrderByDescending(cap => cap.position.y).Take(count).ToArray();
            foreach (Transform cap in caps)
            {
                cap.rotation = Quaternion.identity;
            }
            return "turned " + caps.Length + " caps face up";
        }

        // The tutorial's Animator controller is not here: enters the state of that trigger as the
        // controller would (e.g. OnboardingBattleTrue, the battle step that turns the computer on).
        public static string Tutorial(string trigger)
        {
            if (TutorialManager.Instance == null)
            {
                return "no tutorial";
            }
            TutorialManager.Instance.TriggerEvent(trigger);
            return "tutorial " + trigger;
        }

        // The scene, the space, the stack, the open popups, and the active buttons, toggles, texts,
        // input fields and badges.
        public static string Show()
        {
            StringBuilder text = new StringBuilder("scene " + Engine.ActiveScene + "\n");
            if (SpaceManager.Instance != null && SpaceManager.Instance.CurrentSpace != null)
            {
                text.Append("space ").Append(SpaceManager.Instance.CurrentSpace.SpaceId).Append('\n');
            }
            if (PogsManager.Instance != null && PogsSpawner.Instance != null)
            {
                text.Append("stack ").Append(PogsManager.Instance.pogsInPlay().Count(cap => !PogsSpawner.IsFaceUp(cap.transform))).Append(" caps\n");
                if (PogsManager.Instance.IsMultiplayer && PogsManager.Instance.MatchStarted)
                {
                    text.Append("turn ").Append(PogsManager.Instance.CurrentPlayer.DisplayName).Append('\n');
                }
            }
            foreach (GameObject go in Active())
            {
                string kind = go.GetComponent<BasePopup>() != null ? "popup"
                    : go.GetComponent<Button>() != null ? "button"
                    : go.GetComponent<Toggle>() != null ? "toggle " + (go.GetComponent<Toggle>().isOn ? "on" : "off")
                    : go.GetComponent<InputField>() != null ? "input \"" + go.GetComponent<InputField>().text + "\""
                    : go.GetComponent<Text>() != null && go.GetComponent<Text>().text != "" ? "text \"" + go.GetComponent<Text>().text + "\""
                    : go.GetComponent<Image>() != null && go.name.EndsWith("Badge") ? "badge"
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
