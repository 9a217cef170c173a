/*
 * States a client visit can be in, from arrival to game over.
 */
namespace IxriNo.Prototype.Clients
{
    public enum ClientState
    {
        Arriving, Waiting, Angry, Helped, Leaving, Complete, GameOver, BetweenClients
    }
}
