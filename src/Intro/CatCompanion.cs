/*
 * Lets the player open the entry flow's hint from the cat when hints are offered and the player is
 * under 1.6 units away.
 */
using UnityEngine;

namespace IxriNo.Prototype.Intro
{
    public sealed class CatCompanion : MonoBehaviour, IPlayerInteractable
    {
        [SerializeField] EntryFlow entry;
        [SerializeField] InteractionHighlight highlight;

        public string InteractionHint => "E";
        public InteractionHighlight Highlight => highlight;
        public bool CanInteract(FirstPersonController player) =>
            entry.CanOfferHint && Vector3.Distance(player.transform.position, transform.position) < 1.6f;
        /// <summary>
        /// Rechecks range and hint availability before calling OpenHint.
        /// </summary>
        public bool Interact(FirstPersonController player) => CanInteract(player) && entry.OpenHint();
    }
}
