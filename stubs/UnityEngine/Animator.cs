// Stand-in for Unity: Animator (parameters and the played state; no state machine, no clips) and its controller.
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
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly AnimatorControllerParameter[] parameters;

        /// Host-only: the controller asset as the editor would have built it.
        public RuntimeAnimatorController(string name, params IEnumerable<AnimatorControllerParameter> parameters)
        {
            this.name = name;
            this.parameters = new List<AnimatorControllerParameter>(parameters).ToArray();
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string stateName)
        {
            this.stateName = stateName;
        }

        /// Takes the state's name or its "Layer.State" path, as Unity does.
        public bool IsName(string name)
        {
            return stateName != null && name != null && (name == stateName || name.EndsWith("." + stateName, StringComparison.Ordinal));
        }
    }

    public class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;

        /// Runtime state: a copy made by Instantiate starts from the controller's defaults, as in Unity.
        [NonSerialized]
        private Dictionary<int, double> values;
        [NonSerialized]
        private RuntimeAnimatorController boundController;
        [NonSerialized]
        private string stateName;

        /// <summary>
        /// Only stored: with no clips nothing moves the object by root motion, unlike Unity, where
        /// this setting decides whether animation moves the transform.
        /// </summary>
        public bool applyRootMotion { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set => controller = value;
        }

        public AnimatorControllerParameter[] parameters =>
            controller == null ? new AnimatorControllerParameter[0] : (AnimatorControllerParameter[])controller.parameters.Clone();

        /// A stable 32-bit FNV-1a hash: the same name always gives the same number.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name ?? string.Empty)
            {
                hash = (hash ^ c) * 16777619;
            }

            return unchecked((int)hash);
        }

        public void SetTrigger(string name) => Set(name, StringToHash(name), AnimatorControllerParameterType.Trigger, 1);
        public void SetTrigger(int id) => Set(null, id, AnimatorControllerParameterType.Trigger, 1);
        public void ResetTrigger(string name) => Set(name, StringToHash(name), AnimatorControllerParameterType.Trigger, 0);
        public void ResetTrigger(int id) => Set(null, id, AnimatorControllerParameterType.Trigger, 0);
        public void SetBool(string name, bool value) => Set(name, StringToHash(name), AnimatorControllerParameterType.Bool, value ? 1 : 0);
        public void SetBool(int id, bool value) => Set(null, id, AnimatorControllerParameterType.Bool, value ? 1 : 0);
        public void SetFloat(string name, float value) => Set(name, StringToHash(name), AnimatorControllerParameterType.Float, value);
        public void SetFloat(int id, float value) => Set(null, id, AnimatorControllerParameterType.Float, value);

        /// A trigger reads true until it is reset: there are no transitions here to consume it.
        public bool GetBool(string name) => Get(name, StringToHash(name), AnimatorControllerParameterType.Bool) != 0;
        public bool GetBool(int id) => Get(null, id, AnimatorControllerParameterType.Bool) != 0;
        public float GetFloat(string name) => (float)Get(name, StringToHash(name), AnimatorControllerParameterType.Float);
        public float GetFloat(int id) => (float)Get(null, id, AnimatorControllerParameterType.Float);

        /// <summary>
        /// layer and normalizedTime are ignored and any name is taken without a check, unlike
        /// Unity, which starts the state on the given layer at the given time and warns when the
        /// state is not found.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            this.stateName = stateName;
        }

        /// <summary>
        /// layerIndex is ignored, so every layer reports the last state passed to Play, unlike
        /// Unity, which keeps a current state for each layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateName);
        }

        /// Back to the controller's default values and no played state.
        public void Rebind()
        {
            stateName = null;
            ResetValues();
        }

        private void ResetValues()
        {
            boundController = controller;
            values = new Dictionary<int, double>();
            if (controller == null)
            {
                return;
            }

            foreach (AnimatorControllerParameter parameter in controller.parameters)
            {
                values[parameter.nameHash] = 0;
            }
        }

        /// Nothing to evaluate: values are already in place.
        public void Update(float deltaTime)
        {
        }

        private void Set(string name, int hash, AnimatorControllerParameterType type, double value)
        {
            if (Find(name, hash, type) is AnimatorControllerParameter parameter)
            {
                values[parameter.nameHash] = value;
            }
        }

        private double Get(string name, int hash, AnimatorControllerParameterType type)
        {
            return Find(name, hash, type) is AnimatorControllerParameter parameter ? values[parameter.nameHash] : 0;
        }

        /// Logs Unity's warnings for a missing controller, a missing parameter or a parameter of another type.
        private AnimatorControllerParameter Find(string name, int hash, AnimatorControllerParameterType type)
        {
            if (controller == null)
            {
                Debug.LogWarning("Animator is not playing an AnimatorController", this);
                return null;
            }

            if (!ReferenceEquals(boundController, controller) || values == null)
            {
                ResetValues();
            }

            string label = name ?? "Hash " + hash;
            foreach (AnimatorControllerParameter parameter in controller.parameters)
            {
                if (parameter.nameHash != hash)
                {
                    continue;
                }

                // Bools and triggers share one kind of value, so either setter reaches both.
                bool boolean = type == AnimatorControllerParameterType.Bool || type == AnimatorControllerParameterType.Trigger;
                bool parameterBoolean = parameter.type == AnimatorControllerParameterType.Bool || parameter.type == AnimatorControllerParameterType.Trigger;
                if (parameter.type == type || (boolean && parameterBoolean))
                {
                    return parameter;
                }

                Debug.LogWarning("Parameter '" + label + "' is not of type " + type + ".", this);
                return null;
            }

            Debug.LogWarning("Parameter '" + label + "' does not exist.", this);
            return null;
        }
    }
}
