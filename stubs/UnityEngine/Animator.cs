// Stand-in for the Unity engine (UnityEngine): an Animator that only records what it is asked; no clips play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string stateName)
        {
            this.stateName = stateName;
        }

        public bool IsName(string name)
        {
            return stateName != null && (name == stateName || name == "Base Layer." + stateName);
        }
    }

    public class Animator : Behaviour
    {
        // The parameters in the order first set, with their last values; the state is the last trigger set.
        internal List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();
        internal Dictionary<string, object> values = new Dictionary<string, object>();
        internal Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        internal string state;
        private string entered;
        // The controller asset's part that the start gives: the behaviours of the state each trigger enters.
        internal Dictionary<string, StateMachineBehaviour[]> states = new Dictionary<string, StateMachineBehaviour[]>();

        public void AddState(string trigger, params StateMachineBehaviour[] behaviours)
        {
            states[trigger] = behaviours;
        }

        /// <summary>
        /// Only parameters set at least once are listed here, unlike Unity, which lists every
        /// parameter of the controller.
        /// </summary>
        public AnimatorControllerParameter[] parameters
        {
            get { return parameterList.ToArray(); }
        }

        public void SetTrigger(string name)
        {
            Set(name, AnimatorControllerParameterType.Trigger, true);
            state = name;
            StateMachineBehaviour[] behaviours;
            if (states.TryGetValue(name, out behaviours))
            {
                // Entering a state of the start's exits the one entered before it.
                if (entered != null)
                {
                    foreach (StateMachineBehaviour behaviour in states[entered])
                    {
                        behaviour.OnStateExit(this, new AnimatorStateInfo(entered), 0);
                    }
                }
                entered = name;
                foreach (StateMachineBehaviour behaviour in behaviours)
                {
                    behaviour.OnStateEnter(this, new AnimatorStateInfo(name), 0);
                }
            }
        }

        public void SetBool(string name, bool value)
        {
            Set(name, AnimatorControllerParameterType.Bool, value);
        }

        public void SetFloat(string name, float value)
        {
            Set(name, AnimatorControllerParameterType.Float, value);
        }

        public void SetInteger(string name, int value)
        {
            Set(name, AnimatorControllerParameterType.Int, value);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            layerWeights[layerIndex] = weight;
        }

        /// <summary>
        /// The layer index is ignored and the state is named after the last trigger set, even one
        /// that no state was added for, unlike Unity, which reports the state its controller has
        /// reached on that layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(state);
        }

        public void Stop()
        {
        }

        private void Set(string name, AnimatorControllerParameterType type, object value)
        {
            if (!values.ContainsKey(name))
            {
                parameterList.Add(new AnimatorControllerParameter { name = name, type = type });
            }
            values[name] = value;
        }
    }
}
