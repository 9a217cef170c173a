/*
 * Checks a list of workshop items against fixed recipes, ignoring their order. Match tries the
 * rows of Ingredients in order and returns the first row whose items each appear exactly once in a
 * list of the same length. The resulting item is derived from that row's index.
 */
using System.Collections.Generic;

namespace IxriNo.Prototype.Crafting
{
    /// <summary>Рецепты верстака: состав сравнивается без учёта порядка деталей.</summary>
    public static class WorkbenchRecipes
    {
        public static readonly string[] Names = {
            "Пластик", "Сталь", "Пружина", "Медь", "Силикон", "Резина", "Микросхема", "Датчик",
            "Механическая кнопка", "Силиконовая кнопка", "Сенсорная кнопка", "Магнитная кнопка", "Оптическая", "Пьезокнопка"
        };

        public static readonly WorkshopItem[][] Ingredients = {
            new[] { WorkshopItem.Copper, WorkshopItem.Plastic },
            new[] { WorkshopItem.Chip, WorkshopItem.Copper },
            new[] { WorkshopItem.Plastic, WorkshopItem.Steel, WorkshopItem.Spring, WorkshopItem.Copper },
            new[] { WorkshopItem.Plastic, WorkshopItem.Silicone, WorkshopItem.Rubber, WorkshopItem.Copper },
            new[] { WorkshopItem.Plastic, WorkshopItem.Chip, WorkshopItem.Copper },
            new[] { WorkshopItem.Plastic, WorkshopItem.Chip, WorkshopItem.Sensor, WorkshopItem.Copper }
        };

        public static bool Match(IReadOnlyList<WorkshopItem> items, out WorkshopItem result)
        {
            for (int i = 0; i < Ingredients.Length; i++)
            {
                var needed = Ingredients[i];
                // The length check together with the once-each check below means the list must be
                // a reordering of the row; since no row is empty, an empty list never matches.
                if (items.Count != needed.Length)
                {
                    continue;
                }
                var matches = true;
                foreach (var item in needed)
                {
                    var count = 0;
                    for (int j = 0; j < items.Count; j++)
                    {
                        if (items[j] == item)
                        {
                            count++;
                        }
                    }
                    // Both zero and repeated occurrences fail: Copper, Copper does not match the
                    // row Copper, Plastic, while Plastic, Copper does.
                    if (count != 1)
                    {
                        matches = false;
                        break;
                    }
                }
                if (matches)
                {
                    // Offset from Chip by row index: row 0 gives Chip, row 5 gives Chip + 5.
                    result = WorkshopItem.Chip + i;
                    return true;
                }
            }
            // When nothing matches, the result is Plastic and false is returned, so callers have
            // to check the return value.
            result = WorkshopItem.Plastic;
            return false;
        }
    }
}
