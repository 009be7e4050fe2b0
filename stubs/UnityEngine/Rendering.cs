// Stand-in for the Unity engine, written for this project: placeholders that only hold state,
// since nothing is rendered here.

namespace UnityEngine
{
    /// <summary>
    /// Animator only stores parameters in a dictionary and records Play's state name and time,
    /// ignoring the layer and running no transitions, unlike Unity's Animator, which evaluates its
    /// controller.
    /// </summary>
    public sealed class Sprite : Object
    {
    }

    public sealed class Material : Object
    {
        public Color color = Color.white;
    }

    public sealed class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Material material;
    }

    public sealed class Animator : Behaviour
    {
        public string playing;
        public float normalizedTime;
        public readonly System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>();

        public void SetTrigger(string name) { parameters[name] = true; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void Play(string stateName) { Play(stateName, 0, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            playing = stateName;
            this.normalizedTime = normalizedTime;
        }
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField]
        bool emitting;

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emitting; }
                set { system.emitting = value; }
            }
        }
    }
}
