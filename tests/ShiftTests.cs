/*
 * Tests shift rules by driving a scripted game with text commands ("press e", "wait", "drag",
 * "click", "button") and checking the scene's session, wallet, terminal and bench. One test runs
 * two failed visits into game over and then restarts. One fills a terminal slot past its cap and
 * tries an order the balance can't cover. One returns a bench result to its stock.
 */
using IxriNo.Prototype.Clients;
using IxriNo.Prototype.Crafting;
using UnityEngine;
using Xunit;
using static IxriNo.Prototype.Tests.Play;

namespace IxriNo.Prototype.Tests
{
    /// <summary>The rules under the jobs: visit states, the terminal's refusals, a material result.</summary>
    public class ShiftTests
    {
        [Fact]
        public void Wrong_parts_crack_then_break_the_glass_and_restart_mends_it()
        {
            var game = AtWindow();
            var session = game.Scene.Session;
            HearComplaint(game);
            Hand(game, WorkshopItem.Touch);
            game.Run("press e");
            // The first wrong part drops integrity to 1, below the 2 that a restart restores, and
            // the balance stays at 60.
            Assert.Equal((ClientState.Angry, 1, 60), (session.State, session.Integrity, game.Scene.Wallet.Balance));
            Assert.True(Named("Impact cracks").activeSelf);
            // The camera has moved off its rest position of (0, 0.5, 0).
            Assert.NotEqual(new Vector3(0f, 0.5f, 0f), game.Scene.Player.ViewCamera.transform.localPosition);
            // The angry client passes through leaving and between-clients before visit 2 arrives.
            game.Run("wait 0.7");
            Assert.Equal(ClientState.Leaving, session.State);
            game.Run("wait 5.5");
            Assert.Equal(ClientState.BetweenClients, session.State);
            game.Run("wait 2.6");
            Assert.Equal((2, ClientState.Arriving), (session.VisitNumber, session.State));
            game.Run("wait 5.2");
            HearComplaint(game);
            Hand(game, WorkshopItem.Touch);
            // A second wrong part brings integrity to 0 and ends the shift; Run returns the screen
            // text checked below.
            var screen = game.Run("press e");
            Assert.Equal((ClientState.GameOver, 0), (session.State, session.Integrity));
            Assert.Contains("Стекло разбито. Смена окончена.", screen);
            Assert.True(game.Scene.Player.IsInModalView);
            Assert.False(Named("Glass").GetComponent<Renderer>().enabled);
            // Restart returns to visit 1 with integrity 2, turns the glass's renderer and collider
            // back on and leaves the modal view.
            game.Run("button Restart");
            Assert.Equal((1, ClientState.Arriving, 2), (session.VisitNumber, session.State, session.Integrity));
            Assert.True(Named("Glass").GetComponent<Renderer>().enabled);
            Assert.True(Named("Glass").GetComponent<Collider>().enabled);
            Assert.False(game.Scene.Player.IsInModalView);
        }

        [Fact]
        public void The_terminal_caps_a_slot_at_99_and_refuses_an_order_past_the_balance()
        {
            var game = Shift();
            OpenComputer(game);
            var computer = game.Scene.Computer;
            // Each of 99 adds succeeds; the 100th is refused.
            for (var i = 0; i < 99; i++) Assert.True(computer.Add((int)WorkshopItem.Rubber));
            Assert.False(computer.Add((int)WorkshopItem.Rubber));
            // The order for 99 units is refused, leaves the balance at 60 and shows the refusal
            // text.
            Assert.False(computer.Purchase());
            Assert.Equal((99, 60), (computer.Quantity((int)WorkshopItem.Rubber), game.Scene.Wallet.Balance));
            Assert.Contains("Недостаточно кредитов", game.Screen());
        }

        [Fact]
        public void A_material_result_goes_back_into_its_bin()
        {
            var game = Shift();
            var bench = game.Scene.Bench;
            OpenBench(game);
            game.Run("drag Bin Plastic to Work Area");
            game.Run("drag Bin Copper to Work Area");
            // Plastic plus copper in the work area assembles a chip.
            game.Run("click Assemble Cap");
            Assert.Equal(WorkshopItem.Chip, bench.OutputKind);
            // Clicking the output moves it into chip stock, empties the output and leaves the
            // bench open with nothing held.
            game.Run("click Микросхема");
            Assert.Equal(1, bench.Stock(WorkshopItem.Chip));
            Assert.False(bench.Output);
            Assert.True(bench.IsOpen);
            Assert.Null(game.Scene.Session.HeldItem);
        }
    }
}
