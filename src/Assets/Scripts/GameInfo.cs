using UnityEngine;

// Stores the game object and the current state of the game.
public class GameInfo : MonoBehaviour 
{
	// The unique id in the database.
	public int gameid;
	// The black player's id.
	public int blackplayerid;
	// The white player's id.
	public int whiteplayerid;
	// The game object.
	public Game game;
	// The opponents username.
	public string oppUsername;
}
