// Stand-in for the Unity engine's animation types: they hold their state; nothing moves and no time passes in them.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float normalizedTime, float length, float speed)
        {
            this.normalizedTime = normalizedTime;
            this.length = length;
            this.speed = speed;
        }

        public float normalizedTime { get; }
        public float length { get; }
        public float speed { get; }
    }

    // Every state counts as a one-second clip at normal speed; CrossFade jumps to the state at once.
    public class Animator : Behaviour
    {
        private float m_Speed = 1f;
        private float stateTime;
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed { get => m_Speed; set => m_Speed = value; }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            // Name, layer and transition length are ignored and the state starts at once, while
            // Unity's CrossFade blends into the named state over time.
            stateTime = float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset;
        }

        /// <summary>
        /// Length and speed are always 1 and the time never advances here, unlike Unity's state
        /// info.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateTime, 1f, 1f);

        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class AnimationState
    {
        public float speed { get; set; } = 1f;
        public float normalizedTime { get; set; }
    }

    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] => states.TryGetValue(name, out AnimationState s) ? s : states[name] = new AnimationState();
    }
}
