/*
 * A repair item the player can pick up with E once it is configured as crafted. Picking it up
 * hands it to the owning session to carry, and the session can test it against a client's problem.
 */
using IxriNo.Prototype.Crafting;
using UnityEngine;

namespace IxriNo.Prototype.Clients
{
    public sealed class RepairItem : MonoBehaviour, IPlayerInteractable
    {
        [SerializeField] private ClientSession session;
        [SerializeField] private ClientProblem repairs;
        [SerializeField] private string displayName;
        public WorkshopItem CraftedKind { get; private set; }
        public bool IsCrafted { get; private set; }
        public ClientProblem Repairs => repairs;
        public string DisplayName => displayName;
        public InteractionHighlight Highlight => GetComponent<InteractionHighlight>();
        public string InteractionHint => "E — взять: " + displayName;
        /// <summary>
        /// Pickup requires a crafted item, a session that can carry, empty hands and an active
        /// component.
        /// </summary>
        public bool CanInteract(FirstPersonController player) => IsCrafted && session.CanCarry && !session.HeldItem && isActiveAndEnabled;

        public void ConfigureCrafted(ClientSession owner, WorkshopItem kind)
        {
            session = owner;
            CraftedKind = kind;
            IsCrafted = true;
            displayName = WorkbenchRecipes.Names[(int)kind];
            // Membrane maps to ShortCircuit, and every other kind is recorded as Jammed.
            repairs = kind == WorkshopItem.Membrane ? ClientProblem.ShortCircuit : ClientProblem.Jammed;
        }

        /// <summary>
        /// Only Membrane fixes ShortCircuit and only Mechanical fixes Jammed; uncrafted items fix
        /// nothing.
        /// </summary>
        public bool RepairsProblem(ClientProblem problem) => IsCrafted &&
            ((CraftedKind == WorkshopItem.Membrane && problem == ClientProblem.ShortCircuit) ||
             (CraftedKind == WorkshopItem.Mechanical && problem == ClientProblem.Jammed));

        public void PlaceInHand(Camera camera)
        {
            if (Highlight) Highlight.SetHighlighted(false);
            // Disabled colliders stop the held item from blocking raycasts and physics.
            foreach (Collider collider in GetComponentsInChildren<Collider>()) collider.enabled = false;
            transform.SetParent(camera.transform, true);
            Vector3 scale = camera.transform.lossyScale;
            // Offsets are divided by the camera's scale so they stay fixed in world units: at
            // scale 2, local x is 0.07, which gives 0.14.
            transform.localPosition = new Vector3(0.14f / scale.x, -0.10f / scale.y, 0.28f / scale.z);
            transform.localRotation = Quaternion.Euler(-65, 0, 0);
        }

        public bool Interact(FirstPersonController player)
        {
            if (!CanInteract(player)) return false;
            session.Carry(this);
            return true;
        }
    }
}
