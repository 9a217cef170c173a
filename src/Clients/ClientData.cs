/*
 * Enums for client problems, problem selection, dialogue keys, question topic flags and intro
 * stages.
 */
namespace IxriNo.Prototype.Clients
{
    public enum ClientProblem { ShortCircuit, Jammed }
    public enum ProblemSelection { Random, ShortCircuit, Jammed }
    /// <summary>
    /// Noun ordinals 0–4 give the QuestionTopics bits: Electricity, ordinal 3, maps to 8.
    /// </summary>
    public enum DialogueKey { Button, Water, Plant, Electricity, Robot, And, Question, Delete }
    /// <summary>Bitmask copy of submitted nouns, independent of connector order.</summary>
    [System.Flags]
    public enum QuestionTopics { None = 0, Button = 1, Water = 2, Plant = 4, Electricity = 8, Robot = 16 }
}

namespace IxriNo.Prototype.Intro
{
    public enum EntryStage
    {
        MainMenu, Blackout, Introduction, Finishing, Shift, ReturningControl, CompanionDialogue
    }
}
