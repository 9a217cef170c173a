using System.Linq;
using IxriNo.Prototype.Clients;
using IxriNo.Prototype.Crafting;
using IxriNo.Prototype.Example;
using UnityEngine;

namespace IxriNo.Prototype.Tests
{
    /// <summary>Plays the start's own commands through the scene the start builds.</summary>
    static class Play
    {
        /// <summary>Started from the menu; the cat's first line has begun to type.</summary>
        public static Driver Tour()
        {
            var game = new Driver();
            game.Run("click Start Button");
            game.Run("wait 3.3");
            return game;
        }

        /// <summary>The tour skipped and ended: first-person control, the first client on its way.</summary>
        public static Driver Shift()
        {
            var game = Tour();
            game.Run("click Skip Button");
            game.Run("wait 3");
            game.Run("press space");
            game.Run("wait 1.5");
            return game;
        }

        public static Driver AtWindow()
        {
            var game = Shift();
            game.Run("wait 8");
            return game;
        }

        public static void HearComplaint(Driver game)
        {
            game.Run("face Give Point");
            game.Run("press e");
            game.Run("wait 6");
            game.Run("press escape");
        }

        public static void OpenBench(Driver game)
        {
            game.Run("face Work Area");
            game.Run("hold w 0.7");
            game.Run("face Work Area");
            game.Run("press e");
        }

        public static string OpenComputer(Driver game)
        {
            game.Run("face Monitor");
            game.Run("hold w 0.5");
            game.Run("face Monitor");
            return game.Run("press e");
        }

        /// <summary>Puts a crafted part in the player's hand, as the bench's tray hands it over.</summary>
        public static void Hand(Driver game, WorkshopItem kind)
        {
            var part = new GameObject(kind.ToString()).AddComponent<RepairItem>();
            part.ConfigureCrafted(game.Scene.Session, kind);
            game.Scene.Session.Carry(part);
        }

        public static GameObject Named(string name) => StandIn.Objects.First(o => o.name == name);

        public static bool Outlined(string name) =>
            Named(name).GetComponentsInChildren<Renderer>().Any(r => r.sharedMaterials.Any(m => m.name == "Outline"));
    }
}
