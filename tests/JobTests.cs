/*
 * Plays each job end to end through a Driver that takes text commands (point, click, press, hold,
 * face, drag, button, wait) and returns the screen as text, which begins with the active camera's
 * name in brackets. Each test builds its own game from the main menu, either directly or through
 * Play's helpers, which chain the same commands to reach the tour, the shift or a client at the
 * window. The assertions read both that screen text and the scene's components. The seconds in
 * each wait command set how quickly a sequence has to finish for the test to pass.
 */
using System;
using System.Collections.Generic;
using IxriNo.Prototype.Clients;
using IxriNo.Prototype.Crafting;
using IxriNo.Prototype.Example;
using IxriNo.Prototype.Intro;
using UnityEngine;
using Xunit;
using static IxriNo.Prototype.Tests.Play;

namespace IxriNo.Prototype.Tests
{
    /// <summary>One test a job of ../shared/jobs.md, played from the main menu.</summary>
    public class JobTests
    {
        /// <summary>
        /// Home spot of the cat: the tour's last flight ends here, and the handover to first-person
        /// control leaves the cat here.
        /// </summary>
        static readonly Vector3 CatHome = new(-6.85f, 1f, -3.35f);

        [Fact]
        public void J1_start_goes_dark_and_opens_the_tour()
        {
            var game = new Driver();
            // Pointing alone, with no click, is enough for the start button to get the Outline
            // material.
            game.Run("point Start Button");
            Assert.True(Outlined("Start Button"));
            game.Run("click Start Button");
            // 0.7 s after the click the lamp is fully out and the fade is showing, but the tour
            // has not yet taken over.
            game.Run("wait 0.7");
            Assert.Equal(0f, game.Scene.Lamp.intensity);
            Assert.True(game.Scene.Fade.isActiveAndEnabled);
            // At 3.3 s in total the tour camera is active and the fade object is switched off. The
            // screen holds the greeting's first words with a two-space indent but not its later
            // part, so the line is still typing.
            var screen = game.Run("wait 2.6");
            Assert.StartsWith("[Tour Camera]", screen);
            Assert.False(game.Scene.Fade.gameObject.activeSelf);
            Assert.Contains("\n  Доброй", screen);
            Assert.DoesNotContain("по кнопкам\"", screen);
            var tour = Named("Tour Camera").transform;
            // The dot product of two unit vectors is the cosine of the angle between them, so a
            // value above 0.9 means the tour camera looks at the cat within about 26 degrees.
            Assert.True(Vector3.Dot((game.Scene.Cat.position - tour.position).normalized, tour.forward) > 0.9f);
        }

        [Fact]
        public void J2_quit_ends_the_program_shortly_after_the_click()
        {
            var game = new Driver();
            game.Run("click Quit Button");
            // Quit is false right after the click and true within 0.3 s, so the program ends after
            // a short delay rather than at once.
            Assert.False(game.Quit);
            game.Run("wait 0.3");
            Assert.True(game.Quit);
        }

        [Fact]
        public void J3_the_tour_types_flies_and_hands_over_control()
        {
            var game = Tour();
            var entry = game.Scene.Entry;
            game.Run("press space");
            game.Run("wait 0.7");
            Assert.False(entry.IsRevealing);
            var stops = new Dictionary<int, Vector3> { [2] = new(-7.65f, 0.9f, -3.12f), [4] = new(-5.05f, 0.82f, -2.87f), [5] = CatHome };
            for (var line = 1; line < 10; line++)
            {
                game.Run("press space");
                Assert.Equal(line, entry.LineIndex);
                if (stops.TryGetValue(line, out var stop))
                {
                    Assert.True(entry.IsFlying);
                    // 2.5 s is the time allowed for a flight, and the cat must land within 0.03
                    // units of the stop.
                    game.Run("wait 2.5");
                    Assert.True(Vector3.Distance(game.Scene.Cat.position, stop) < 0.03f);
                }
                while (entry.IsRevealing) game.Run("wait 0.5");
            }
            game.Run("press space");
            var screen = game.Run("wait 1.5");
            Assert.Equal(EntryStage.Shift, entry.Stage);
            Assert.StartsWith("[View Camera]", screen);
            Assert.False(game.Scene.Player.IsInModalView);
            Assert.True(Vector3.Distance(game.Scene.Cat.position, CatHome) < 0.03f);
            // The client's sprite stays hidden at the handover and shows within another 2.1 s, as
            // visit 1 begins.
            Assert.False(Named("Client Sprite").GetComponent<SpriteRenderer>().enabled);
            game.Run("wait 2.1");
            Assert.True(Named("Client Sprite").GetComponent<SpriteRenderer>().enabled);
            Assert.Equal(1, game.Scene.Session.VisitNumber);
        }

        [Fact]
        public void J4_the_skip_button_ends_the_tour_at_the_next_space()
        {
            var game = Tour();
            // Skip does not change the line: after 3 s the confirmation appears and LineIndex is
            // still 0. A single space then ends the tour.
            game.Run("click Skip Button");
            var screen = game.Run("wait 3");
            Assert.Contains("Команда «Пропуск вступительного ознакомления» выполнена.", screen);
            Assert.Equal(0, game.Scene.Entry.LineIndex);
            game.Run("press space");
            game.Run("wait 1.5");
            Assert.Equal(EntryStage.Shift, game.Scene.Entry.Stage);
        }

        [Fact]
        public void J5_the_player_walks_looks_and_uses_what_is_in_reach()
        {
            var game = Shift();
            var player = game.Scene.Player.transform;
            var start = player.position;
            // Facing first aims the walk. 0.7 s of W must cover more than 0.9 units, and facing
            // again from there brings the table into reach, so its prompt and outline show.
            game.Run("face Work Area");
            game.Run("hold w 0.7");
            Assert.True(Vector3.Distance(player.position, start) > 0.9f);
            var screen = game.Run("face Work Area");
            Assert.Contains("E — работать за столом", screen);
            Assert.True(Outlined("Table"));
            // E at the table opens the bench under the Work Camera.
            screen = game.Run("press e");
            Assert.StartsWith("[Work Camera]", screen);
            Assert.True(game.Scene.Bench.IsOpen);
            var at = player.position;
            // While the bench is open, holding W leaves the player exactly where it was.
            game.Run("hold w 0.5");
            Assert.Equal(at, player.position);
            game.Run("press e");
            Assert.False(game.Scene.Bench.IsOpen);
            // Once the bench is closed, turning to the cat clears the table's prompt and outline.
            screen = game.Run("face Cat");
            Assert.DoesNotContain("E — работать за столом", screen);
            Assert.False(Outlined("Table"));
        }

        [Fact]
        public void J6_talking_to_the_client_types_its_complaint_and_keeps_it()
        {
            var game = AtWindow();
            // Talking starts at the Give Point. After 1.5 s the client's opening line is typing
            // and a robot voice is playing.
            game.Run("face Give Point");
            var screen = game.Run("press e");
            Assert.StartsWith("[Dialogue Camera]", screen);
            screen = game.Run("wait 1.5");
            Assert.Contains("\n  Раньше одного", screen);
            Assert.Contains("Client Voice: Robot voice", screen);
            // Space moves on to the complaint, which must appear within 1 s as the definition's
            // Complaint text.
            game.Run("press space");
            screen = game.Run("wait 1");
            var complaint = game.Scene.Session.Definition.Complaint;
            Assert.Contains(complaint, screen);
            // Escape returns to the View Camera. Talking again shows the same complaint at once,
            // with no wait, so the session keeps it.
            screen = game.Run("press escape");
            Assert.StartsWith("[View Camera]", screen);
            screen = game.Run("press e");
            Assert.StartsWith("[Dialogue Camera]", screen);
            Assert.Contains(complaint, screen);
        }

        [Fact]
        public void J7_the_translator_builds_a_question_and_the_client_answers()
        {
            var game = AtWindow();
            game.Run("face Give Point");
            game.Run("press e");
            // 5 s lets the opening lines finish before any keys are pressed.
            game.Run("wait 5");
            // And on an empty phrase is refused, so EnteredText stays empty.
            game.Run("click Key And");
            Assert.Equal("", game.Scene.Session.EnteredText);
            foreach (var key in new[] { "Water", "And", "Robot" }) game.Run("click Key " + key);
            // A second Water after the phrase Water, And, Robot is refused, so the shown phrase is
            // unchanged.
            var screen = game.Run("click Key Water");
            Assert.Contains("\n  Вода и Робот\n", screen);
            screen = game.Run("click Key Delete");
            Assert.Contains("\n  Вода и\n", screen);
            game.Run("click Key Robot");
            // Question sends the phrase. Within 2 s the phrase shows with a question mark,
            // followed by the client's answer for the topics Water and Robot.
            game.Run("click Key Question");
            screen = game.Run("wait 2");
            Assert.Contains("\n  Вода и Робот?\n", screen);
            Assert.Contains("Робот сухой. Вода ни при чём.", screen);
            // A new question starts from an empty phrase, so Robot alone is sent. A topic set with
            // no answer gets the fallback reply.
            game.Run("click Key Robot");
            game.Run("click Key Question");
            screen = game.Run("wait 1");
            Assert.Contains("\n  Робот?\n", screen);
            Assert.Contains("Не понимаю", screen);
        }

        [Fact]
        public void J8_the_bench_crafts_a_button_into_the_hand()
        {
            var game = Shift();
            var bench = game.Scene.Bench;
            OpenBench(game);
            // Pointing at a bin shows its material and stock, 4 at the start, and outlines the
            // bin.
            var screen = game.Run("point Bin Steel");
            Assert.Contains("Сталь  4", screen);
            Assert.True(Outlined("Bin Steel"));
            // Dropping a bin on itself adds no workpiece and leaves the stock at 4.
            game.Run("drag Bin Steel to Bin Steel");
            Assert.Equal((0, 4), (bench.WorkpieceCount, bench.Stock(WorkshopItem.Steel)));
            game.Run("drag Bin Plastic to Work Area");
            // Clear Bench empties the work area and leaves the Plastic stock at 4.
            game.Run("button Clear Bench");
            Assert.Equal((0, 4), (bench.WorkpieceCount, bench.Stock(WorkshopItem.Plastic)));
            // Plastic, Steel and Spring are not a full set, so the bench warns of a mismatch but
            // keeps all three parts.
            foreach (var part in new[] { "Plastic", "Steel", "Spring" }) screen = game.Run($"drag Bin {part} to Work Area");
            Assert.Contains("Набор не соответствует рецепту", screen);
            Assert.Equal(3, bench.WorkpieceCount);
            // Copper completes the set. Assemble then offers the result, and clicking it puts the
            // part in the hand, closes the bench and returns to the View Camera.
            screen = game.Run("drag Bin Copper to Work Area");
            Assert.Contains("Все материалы подходят", screen);
            screen = game.Run("click Assemble Cap");
            Assert.Contains("Нажмите на кнопку справа — взять в руку", screen);
            screen = game.Run("click Механическая кнопка");
            Assert.StartsWith("[View Camera]", screen);
            Assert.Contains("В руках: Механическая кнопка", screen);
            Assert.False(bench.IsOpen);
            Assert.Equal(WorkshopItem.Mechanical, game.Scene.Session.HeldItem.CraftedKind);
        }

        [Fact]
        public void J9_ordering_spends_credits_and_fills_the_bins()
        {
            var game = Shift();
            var screen = OpenComputer(game);
            Assert.StartsWith("[Screen Camera]", screen);
            // Two Rubber show as x2 at 10 credits, so one costs 5. After one is removed, the order
            // spends 5 and the balance reads 55, which is 60 less 5.
            game.Run("button Add Rubber");
            screen = game.Run("button Add Rubber");
            Assert.Contains("Резина  x2\n  10 кр.", screen);
            game.Run("button Remove Rubber");
            screen = game.Run("button Order");
            Assert.Contains("КРЕДИТЫ  55", screen);
            Assert.Contains("Доставлено в контейнеры рабочего стола", screen);
            // Within 0.5 s the delivered part is both in stock and on the bin's display.
            game.Run("wait 0.5");
            Assert.Equal((1, 1), (game.Scene.Bench.Stock(WorkshopItem.Rubber), game.Scene.Bench.DisplayedStock(WorkshopItem.Rubber)));
            // Ten Silicone cost more than the 55 credits held. The order is refused, the balance
            // stays 55 and the cart keeps all ten.
            for (var i = 0; i < 10; i++) screen = game.Run("button Add Silicone");
            Assert.Contains("Не хватает кредитов", screen);
            screen = game.Run("button Order");
            Assert.Contains("КРЕДИТЫ  55", screen);
            Assert.Equal(10, game.Scene.Computer.Quantity((int)WorkshopItem.Silicone));
        }

        [Fact]
        public void J10_right_buttons_pay_and_the_last_client_ends_the_shift()
        {
            var game = AtWindow();
            var session = game.Scene.Session;
            OpenBench(game);
            // These four parts build the Mechanical button, which J8 shows being taken into the
            // hand.
            foreach (var part in new[] { "Plastic", "Steel", "Spring", "Copper" }) game.Run($"drag Bin {part} to Work Area");
            game.Run("click Assemble Cap");
            game.Run("click Механическая кнопка");
            // The player backs off from the bench for 0.7 s, then faces the Give Point to hear the
            // complaint. That puts the player where E hands the held part over.
            game.Run("hold s 0.7");
            HearComplaint(game);
            var screen = game.Run("press e");
            // The first client is helped by the Mechanical button: its state becomes Helped, the
            // hand empties and the balance rises to 85.
            Assert.Equal(ClientState.Helped, session.State);
            Assert.Equal(85, game.Scene.Wallet.Balance);
            Assert.Contains("В руках: ничего", screen);
            // The visit then runs on timers: Leaving after 3 s, the second visit Arriving 7.6 s
            // later, and Waiting 5.2 s after that.
            game.Run("wait 3");
            Assert.Equal(ClientState.Leaving, session.State);
            game.Run("wait 7.6");
            Assert.Equal((2, ClientState.Arriving), (session.VisitNumber, session.State));
            game.Run("wait 5.2");
            // The second and third visits each get whatever button their dealt problem needs,
            // placed straight in the hand. 15 s covers each leaving and the next arrival.
            for (var visit = 2; visit <= 3; visit++)
            {
                Assert.Equal((visit, ClientState.Waiting), (session.VisitNumber, session.State));
                HearComplaint(game);
                Hand(game, session.Definition.RequiredButton(session.Problem));
                game.Run("press e");
                screen = game.Run("wait 15");
            }
            Assert.Equal(ClientState.Complete, session.State);
            Assert.Contains("Смена окончена. Клиентов больше нет.", screen);
            // Going from 85 to 135 is 50 credits over the last two clients. After the third client
            // the shift is Complete.
            Assert.Equal(135, game.Scene.Wallet.Balance);
        }

        [Fact]
        public void J11_the_cat_shows_this_clients_hint()
        {
            var game = AtWindow();
            var session = game.Scene.Session;
            // Facing the cat shows a bare E prompt and outlines the cat. E opens the Tour Camera,
            // and after 4 s a hint is offered.
            var screen = game.Run("face Cat");
            Assert.Contains("\n  E\n", screen);
            Assert.True(Outlined("Cat"));
            screen = game.Run("press e");
            Assert.StartsWith("[Tour Camera]", screen);
            screen = game.Run("wait 4");
            Assert.Contains(EntryFlow.HintOffer, screen);
            game.Run("click Hint Button");
            screen = game.Run("wait 3");
            // The first client's problem is Jammed, so the hint shown is the Jammed one. Space
            // then returns to first-person control.
            Assert.Contains(session.Definition.Hint(ClientProblem.Jammed), screen);
            screen = game.Run("press space");
            Assert.StartsWith("[View Camera]", screen);
            Assert.Equal(EntryStage.Shift, game.Scene.Entry.Stage);
            // The first client helped, the second, whichever the shift deals, gets the hint for its own problem.
            HearComplaint(game);
            Hand(game, session.Definition.RequiredButton(session.Problem));
            game.Run("press e");
            // Helping the first client and waiting 16 s brings the second client to the window.
            // Its hint must name the button its own problem needs, compared ignoring case.
            game.Run("wait 16");
            Assert.Equal((2, ClientState.Waiting), (session.VisitNumber, session.State));
            foreach (var command in new[] { "face Cat", "press e", "wait 4", "click Hint Button" }) game.Run(command);
            screen = game.Run("wait 3");
            Assert.Contains(WorkbenchRecipes.Names[(int)session.Definition.RequiredButton(session.Problem)], screen, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void J12_sounds_play_and_the_listener_follows_the_camera()
        {
            var game = new Driver();
            var listener = Named("Audio Listener").transform;
            // Each playing sound shows on screen as its source name, a colon and its clip name.
            Assert.Contains("Menu Hum: Menu hum", game.Screen());
            // The listener sits on the menu camera at first and, once the shift starts, on the
            // player's view camera.
            Assert.Equal(Named("Menu Camera").transform.position, listener.position);
            var screen = game.Run("click Start Button");
            Assert.Contains("Buttons: Button press", screen);
            Assert.Contains("Transition: Light out", screen);
            screen = game.Run("wait 3.3");
            Assert.Contains("Room Hum: Room hum", screen);
            Assert.Contains("Cat Voice: Voice", screen);
            Assert.Contains("UI: UI click", game.Run("press space"));
            game.Run("click Skip Button");
            game.Run("wait 3");
            game.Run("press space");
            screen = game.Run("wait 5");
            // Footsteps play within 5 s of the shift starting.
            Assert.Contains("Footsteps: Footstep", screen);
            Assert.Equal(game.Scene.Player.ViewCamera.transform.position, listener.position);
        }
    }
}
