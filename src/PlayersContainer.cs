/*
 * Wraps the player list because JsonUtility serializes objects, not top-level lists.
 */
using System.Collections.Generic;

[System.Serializable]
public class PlayersContainer
{
    public List<Player> Players;
}
