/*
 * Exposes the client tray as an interactable that passes its availability, hint text and the click
 * itself on to ClientSession.
 */
using UnityEngine;

namespace IxriNo.Prototype.Clients
{
    /// <summary>Клик по лотку передаёт выбранную кнопку клиенту.</summary>
    public sealed class ClientGivePoint : MonoBehaviour, IPlayerInteractable
    {
        [SerializeField] private ClientSession session;

        /// <summary>
        /// Looked up on every access, and null if no InteractionHighlight is attached.
        /// </summary>
        public InteractionHighlight Highlight => GetComponent<InteractionHighlight>();
        public string InteractionHint => session.GiveHint;

        public bool CanInteract(FirstPersonController player) => session.CanUseGivePoint;
        public bool Interact(FirstPersonController player) => session.UseGivePoint();
    }
}
