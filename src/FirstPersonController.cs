using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace IxriNo.Prototype
{
    /// <summary>
    /// The player's walk and look, the modal views that suspend them, and the looked-at probe that
    /// drives every IPlayerInteractable. Runs early so the views read input after the player has.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public sealed class FirstPersonController : MonoBehaviour
    {
        [SerializeField] private Camera viewCamera;
        [SerializeField] private TMP_Text hintLabel;
        [SerializeField, Min(0f)] private float walkSpeed = 1.4f;
        [SerializeField, Min(0f)] private float lookSensitivity = 0.1f;
        [SerializeField, Min(0.1f)] private float reach = 2f;
        private readonly RaycastHit[] hits = new RaycastHit[32];
        private IPlayerInteractable target;
        private float yaw;
        private float pitch;
        private int modalFrame;

        public Camera ViewCamera => viewCamera;
        public bool IsInModalView { get; private set; }
        /// <summary>
        /// False in the frame the modal view began, so the press that opened a view cannot also
        /// close it.
        /// </summary>
        public bool ModalInputReady => IsInModalView && Time.frameCount > modalFrame;

        /// <summary>
        /// A modal view stops walking and looking and frees the cursor; leaving it locks and hides
        /// the cursor again.
        /// </summary>
        public void SetModalView(bool modal)
        {
            if (modal && !IsInModalView) modalFrame = Time.frameCount;
            IsInModalView = modal;
            Cursor.lockState = modal ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = modal;
            if (modal) SetTarget(null);
        }

        public void PlaceAt(Vector3 position, float viewYaw, float viewPitch)
        {
            transform.position = position;
            yaw = viewYaw;
            pitch = viewPitch;
            ApplyView();
        }

        /// <summary>
        /// Takes over a camera's pose, so the handoff from a cutscene camera shows no jump, and
        /// returns to first-person control.
        /// </summary>
        public void ResumeFromCamera(Camera source)
        {
            var forward = source.transform.forward;
            yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            pitch = -Mathf.Asin(Mathf.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            ApplyView();
            transform.position += source.transform.position - viewCamera.transform.position;
            viewCamera.enabled = true;
            SetModalView(false);
        }

        private void Update()
        {
            if (IsInModalView) return;
            if (Mouse.current != null)
            {
                var look = Mouse.current.delta.ReadValue() * lookSensitivity;
                yaw += look.x;
                // Pitch is clamped short of straight up or down, where yaw would flip.
                pitch = Mathf.Clamp(pitch - look.y, -85f, 85f);
                ApplyView();
            }
            if (Keyboard.current == null) return;
            var keys = Keyboard.current;
            var input = new Vector3((keys.dKey.isPressed ? 1f : 0f) - (keys.aKey.isPressed ? 1f : 0f), 0f,
                (keys.wKey.isPressed ? 1f : 0f) - (keys.sKey.isPressed ? 1f : 0f));
            // Walking follows the view's yaw only, so looking down does not slow the player.
            transform.position += Quaternion.Euler(0f, yaw, 0f) * input.normalized * (walkSpeed * Time.deltaTime);

            SetTarget(Probe());
            if (target != null)
            {
                hintLabel.text = target.InteractionHint;
                if (keys.eKey.wasPressedThisFrame) target.Interact(this);
            }
        }

        private void ApplyView()
        {
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            viewCamera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }

        /// <summary>
        /// The nearest collider in reach that is not the player's own; it counts only if an
        /// interactable above it accepts the player now.
        /// </summary>
        private IPlayerInteractable Probe()
        {
            var view = viewCamera.transform;
            var count = Physics.RaycastNonAlloc(new Ray(view.position, view.forward), hits, reach, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            Collider nearest = null;
            var distance = float.PositiveInfinity;
            for (var i = 0; i < count; i++)
            {
                if (hits[i].collider.transform.IsChildOf(transform) || hits[i].distance >= distance) continue;
                nearest = hits[i].collider;
                distance = hits[i].distance;
            }
            var found = nearest ? nearest.GetComponentInParent<IPlayerInteractable>() : null;
            return found != null && found.CanInteract(this) ? found : null;
        }

        private void SetTarget(IPlayerInteractable next)
        {
            if (next == target) return;
            if (target != null && target.Highlight) target.Highlight.SetHighlighted(false);
            target = next;
            if (target != null && target.Highlight) target.Highlight.SetHighlighted(true);
            hintLabel.gameObject.SetActive(target != null);
        }
    }
}
