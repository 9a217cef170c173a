using System.Collections.Generic;
using UnityEngine;

namespace IxriNo.Prototype
{
    /// <summary>
    /// Outlines what the player points at by adding an outline material to its renderers. One placed
    /// in the scene outlines its own object's renderers; Configure hands it others at run time.
    /// </summary>
    public sealed class InteractionHighlight : MonoBehaviour
    {
        [SerializeField] private Material outline;
        private Renderer[] targets;
        private bool highlighted;

        private void Awake()
        {
            if (targets == null) targets = GetComponentsInChildren<Renderer>();
        }

        public void Configure(Renderer[] renderers, Material material)
        {
            SetHighlighted(false);
            targets = renderers;
            outline = material;
        }

        /// <summary>
        /// Repeating the current state changes nothing, so callers may set it every frame.
        /// </summary>
        public void SetHighlighted(bool value)
        {
            if (value == highlighted || targets == null || !outline) return;
            highlighted = value;
            foreach (var target in targets)
            {
                if (!target) continue;
                var materials = new List<Material>(target.sharedMaterials);
                if (value) materials.Add(outline);
                else materials.Remove(outline);
                target.sharedMaterials = materials.ToArray();
            }
        }
    }
}
