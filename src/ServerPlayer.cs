/*
 * Maps each NetworkPlayer to the GameObject network-instantiated for it. spawnPlayer builds the
 * object from the scene playerInfo's playerPrefab and records it. deletePlayer clears that
 * object's buffered RPCs, destroys it on all peers and drops the entry. handlePlayerInput receives
 * Client.sendInputToServer's RPC and deserializes the PlayerData it carries.
 */
using UnityEngine;
using System.Collections;
public class ServerPlayer : MonoBehaviour {
	private Hashtable players = new Hashtable();

	
	public void spawnPlayer(NetworkPlayer player) {
		Debug.Log("Spawning player game object for player "+ player);
		
		playerInfo aPlayer = GameObject.FindObjectOfType<playerInfo>();
		// Network.Instantiate creates the object on every peer in group 0, three units above the
		// origin.
		GameObject instance = (GameObject)Network.Instantiate(aPlayer.playerPrefab, Vector3.up * 3, Quaternion.identity, 0);

		// A second spawn for the same player overwrites the entry, and the earlier object is no
		// longer tracked.
		players[player] = instance;
	}
	
	public void deletePlayer(NetworkPlayer player) {
		Debug.Log("deleting player game object for player "+ player);
		// The player must have been spawned; otherwise the lookup gives null and the GetComponent
		// call on the next line fails.
		GameObject instance = (GameObject)players[player];
		// Buffered RPCs are removed first, so players who join later don't receive calls for the
		// destroyed view.
		Network.RemoveRPCs(instance.GetComponent<NetworkView>().viewID);
		Network.Destroy(instance);
		players.Remove(player);
	}
	[RPC]
	public void handlePlayerInput(NetworkPlayer player, string data) {
		Debug.Log("Received move from player " + player);
		
		GameObject controlledCharacter = (GameObject)players[player];
		playerInfo.PlayerData playerData = playerInfo.PlayerData.Deserialize(data);
		Debug.Log("Received move from player " + playerData.gamename+":"+playerData.playername);
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
