/*
 * Animates a physical dialogue key. TryPress asks the session to accept the key, then runs a
 * 0.3-second press in which the part sinks 0.018 units over 0.09 seconds and rises over 0.21
 * seconds. Hover highlighting is suppressed during the press and restored from the remembered
 * hover state when it ends.
 */
using UnityEngine;

namespace IxriNo.Prototype.Clients
{
    public sealed class ClientDialogueButton : MonoBehaviour
    {
        [SerializeField] private ClientSession session;
        [SerializeField] private DialogueKey key;
        [SerializeField] private Transform movingPart;
        [SerializeField] private InteractionHighlight highlight;
        [SerializeField] private WorkshopAudio soundEffects;
        private Vector3 rest;
        /// <summary>
        /// Starts at 1, past the 0.3-second press, so the key begins idle.
        /// </summary>
        private float elapsed = 1f;
        private bool isHovered;
        public DialogueKey Key => key;
        public Transform MovingPart => movingPart;
        public bool IsPressing => elapsed < 0.3f;

        private void Awake() => rest = movingPart.localPosition;
        public bool TryPress()
        {
            // The session is asked only when no press is running, so clicks during the animation
            // never reach it.
            if (IsPressing || !session.TryKey(key))
            {
                return false;
            }
            elapsed = 0f;
            if (soundEffects) soundEffects.PlayButton();
            highlight.SetHighlighted(false);
            return true;
        }
        public void SetHover(bool hover)
        {
            isHovered = hover;
            highlight.SetHighlighted(hover && !IsPressing);
        }

        private void Update()
        {
            if (!IsPressing)
            {
                return;
            }

            elapsed = Mathf.Min(0.3f, elapsed + Time.deltaTime);
            // At elapsed 0.3 the clamp gives a depth of 0, returning the part exactly to rest.
            var depth = elapsed < 0.09f ? Mathf.SmoothStep(0f, 1f, elapsed / 0.09f)
                : 1f - Mathf.SmoothStep(0f, 1f, (elapsed - 0.09f) / 0.21f);
            movingPart.localPosition = rest + Vector3.down * (0.018f * depth);
            if (!IsPressing)
            {
                highlight.SetHighlighted(isHovered);
            }
        }

        private void OnDisable()
        {
            // Snaps back mid-press and ends the press, so the key is idle when it is re-enabled.
            if (IsPressing) movingPart.localPosition = rest;
            elapsed = 1f;
            SetHover(false);
        }
    }
}
