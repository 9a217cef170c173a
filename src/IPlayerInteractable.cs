namespace IxriNo.Prototype
{
    /// <summary>Shared contract for objects the looked-at probe can trigger with E.</summary>
    public interface IPlayerInteractable
    {
        bool CanInteract(FirstPersonController player);
        /// <summary>
        /// Returns whether the interaction happened.
        /// </summary>
        bool Interact(FirstPersonController player);
        string InteractionHint { get; }
        InteractionHighlight Highlight { get; }
    }
}
