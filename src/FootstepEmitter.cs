using UnityEngine;

namespace IxriNo.Prototype
{
    /// <summary>Plays a step at a steady pace while its walker moves.</summary>
    [RequireComponent(typeof(AudioSource))]
    public sealed class FootstepEmitter : MonoBehaviour
    {
        [SerializeField] private AudioClip step;
        [SerializeField, Min(0.05f)] private float interval = 0.42f;
        private AudioSource source;
        private float untilNextStep;

        private void Awake() => source = GetComponent<AudioSource>();

        /// <summary>
        /// Called every frame; standing still resets the pace, so the next walk steps off at once.
        /// </summary>
        public void Tick(bool walking)
        {
            if (!walking)
            {
                untilNextStep = 0f;
                return;
            }
            untilNextStep -= Time.deltaTime;
            if (untilNextStep > 0f) return;
            untilNextStep += interval;
            if (step) source.PlayOneShot(step);
        }
    }
}
