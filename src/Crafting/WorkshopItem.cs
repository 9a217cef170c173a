/*
 * Crafted item kinds; their ordinals index WorkbenchRecipes.Names when crafted items are named.
 */
namespace IxriNo.Prototype.Crafting
{
    public enum WorkshopItem
    {
        Plastic, Steel, Spring, Copper, Silicone, Rubber,
        Chip, Sensor, Mechanical, Membrane, Touch, Magnetic, Optical, Piezo
    }
}
