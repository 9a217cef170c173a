/*
 * Checks the game's rules directly, without playing: which keys the question composer takes and
 * how it shows the phrase, how recipes match, how a client picks a reaction or an answer, and when
 * the wallet spends. Most tests build their objects in place; one reads the first entry of
 * Visitors, and one sets a private field by name through Workshop.Set. Parallel runs are off for
 * the whole assembly, because the tests share the static object list that Play.Named searches and
 * the wallet test resets.
 */
using System;
using System.Linq;
using IxriNo.Prototype.Clients;
using IxriNo.Prototype.Crafting;
using IxriNo.Prototype.Delivery;
using IxriNo.Prototype.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxriNo.Prototype.Tests
{
    public class RuleTests
    {
        [Fact]
        public void QuestionComposer_refuses_keys_the_phrase_cannot_take()
        {
            // A phrase must open with a topic: And, Delete and Question are refused on an empty
            // phrase, and so is Plant.
            var composer = new QuestionComposer();
            Assert.False(composer.TryAppend(DialogueKey.And));
            Assert.False(composer.TryAppend(DialogueKey.Delete));
            Assert.False(composer.TryAppend(DialogueKey.Question));
            Assert.False(composer.TryAppend(DialogueKey.Plant));
            Assert.True(composer.TryAppend(DialogueKey.Water));
            // Two topics need an And between them. A second And, a Question after a trailing And,
            // and a topic already in the phrase are all refused.
            Assert.False(composer.TryAppend(DialogueKey.Robot));
            Assert.True(composer.TryAppend(DialogueKey.And));
            Assert.False(composer.TryAppend(DialogueKey.And));
            Assert.False(composer.TryAppend(DialogueKey.Question));
            Assert.False(composer.TryAppend(DialogueKey.Water));
            Assert.True(composer.TryAppend(DialogueKey.Robot));
            // With two topics no further And is taken, and Question closes the phrase. Four keys
            // were accepted but Count is 3, so Question does not add to it.
            Assert.False(composer.TryAppend(DialogueKey.And));
            Assert.True(composer.TryAppend(DialogueKey.Question));
            Assert.Equal(3, composer.Count);
        }

        [Fact]
        public void QuestionComposer_shows_a_trailing_and_and_keeps_topics_as_bits()
        {
            var composer = new QuestionComposer();
            composer.TryAppend(DialogueKey.Button);
            // A trailing And appears in DisplayText but not in Text, and Topics holds one flag per
            // topic.
            composer.TryAppend(DialogueKey.And);
            Assert.Equal("Кнопка и", composer.DisplayText);
            Assert.Equal("Кнопка", composer.Text);
            Assert.Equal(QuestionTopics.Button, composer.Topics);
            composer.TryAppend(DialogueKey.Electricity);
            Assert.Equal("Кнопка и Электричество", composer.DisplayText);
            Assert.Equal(QuestionTopics.Button | QuestionTopics.Electricity, composer.Topics);
            // Delete removes the last topic and leaves the And before it.
            Assert.True(composer.TryAppend(DialogueKey.Delete));
            Assert.Equal("Кнопка и", composer.DisplayText);
        }

        [Fact]
        public void Recipes_match_in_any_order_and_row_i_gives_chip_plus_i()
        {
            // Each recipe row still matches when reversed, and row i yields the item i places
            // after Chip in WorkshopItem; for example, row 0 gives Chip.
            for (var i = 0; i < WorkbenchRecipes.Ingredients.Length; i++)
            {
                Assert.True(WorkbenchRecipes.Match(WorkbenchRecipes.Ingredients[i].Reverse().ToArray(), out var result));
                Assert.Equal(WorkshopItem.Chip + i, result);
            }
        }

        [Fact]
        public void Recipes_refuse_duplicates_extra_parts_and_an_empty_set()
        {
            // Repeated parts, a part set that matches no recipe and the empty set never match. The
            // third set repeats Spring where the Mechanical set of J8 has Copper.
            Assert.False(WorkbenchRecipes.Match(new[] { WorkshopItem.Copper, WorkshopItem.Copper }, out _));
            Assert.False(WorkbenchRecipes.Match(new[] { WorkshopItem.Copper, WorkshopItem.Plastic, WorkshopItem.Steel }, out _));
            Assert.False(WorkbenchRecipes.Match(new[] { WorkshopItem.Plastic, WorkshopItem.Steel, WorkshopItem.Spring, WorkshopItem.Spring }, out _));
            Assert.False(WorkbenchRecipes.Match(Array.Empty<WorkshopItem>(), out _));
        }

        [Fact]
        public void Client_reaction_prefers_a_fixed_reaction_else_judges_the_button()
        {
            var client = ScriptableObject.CreateInstance<ClientDefinition>();
            // Workshop.Set fills the private reactions array by name. The fixed reaction for
            // Mechanical gives its own text for each problem.
            Workshop.Set(client, "reactions", new[] { new ButtonReaction { button = WorkshopItem.Mechanical, shortCircuit = "Не то", jammed = "Ура" } });
            Assert.Equal("Ура", client.Reaction(WorkshopItem.Mechanical, ClientProblem.Jammed));
            Assert.Equal("Не то", client.Reaction(WorkshopItem.Mechanical, ClientProblem.ShortCircuit));
            // A button with no fixed reaction falls back to SuccessReply or FailureReply,
            // depending on whether it fits the problem: here Membrane fits ShortCircuit and Touch
            // does not fit Jammed.
            Assert.Equal(client.SuccessReply, client.Reaction(WorkshopItem.Membrane, ClientProblem.ShortCircuit));
            Assert.Equal(client.FailureReply, client.Reaction(WorkshopItem.Touch, ClientProblem.Jammed));
        }

        [Fact]
        public void Client_answer_needs_the_exact_topic_set()
        {
            // The same topic set gets a different answer for each problem. Water alone is not an
            // exact match for any answer, so it gets the fallback.
            var client = Visitors.First();
            Assert.Equal("Робот сухой. Вода ни при чём.", client.Answer(QuestionTopics.Water | QuestionTopics.Robot, ClientProblem.Jammed));
            Assert.Equal("Робот попал под дождь.", client.Answer(QuestionTopics.Water | QuestionTopics.Robot, ClientProblem.ShortCircuit));
            Assert.Equal("Не понимаю", client.Answer(QuestionTopics.Water, ClientProblem.Jammed));
        }

        [Fact]
        public void Wallet_spends_only_what_it_holds()
        {
            // The static object list is cleared first, so the wallet is built in an empty scene.
            StandIn.Reset();
            var wallet = new GameObject("Wallet").AddComponent<CreditWallet>();
            var changes = 0;
            wallet.Changed += () => changes++;
            // Zero, negative amounts and amounts above the balance are refused without raising
            // Changed. Spending all 60 leaves 0 and raises Changed once, so a new wallet holds 60.
            Assert.False(wallet.TrySpend(0));
            Assert.False(wallet.TrySpend(-5));
            Assert.False(wallet.TrySpend(61));
            Assert.Equal(0, changes);
            Assert.True(wallet.TrySpend(60));
            Assert.Equal(0, wallet.Balance);
            Assert.Equal(1, changes);
        }
    }
}
