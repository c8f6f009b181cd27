/*
 * Gives a player a client-side connection through Unity's legacy networking. OnGUI shows a connect
 * button while disconnected, and a status and a disconnect button otherwise. While any key is
 * held, Update sends the XML of the scene's playerInfo to the server by the "handlePlayerInput"
 * RPC. The target address and port are fixed private fields.
 */
using UnityEngine;
using LitJson;


public class Client : MonoBehaviour {
	
	private string remoteIP = "127.0.0.1";
	private int remotePort = 25000;
	/// <summary>
	/// Pixel offset of the first GUI row; each later row adds a multiple of delta.
	/// </summary>
	private int start = 150;
	private int delta = 30;
	
	// Update is called once per frame
	public void Update () {
		// Input.anyKey stays true while a key is held, so input is sent on every frame of the
		// hold, not once per press.
		if(Input.anyKey) {
			sendInputToServer();
		}
	}
	
	public void sendInputToServer() {
		// Uses whichever playerInfo Unity finds first, so the scene needs one before any key is
		// pressed.
		playerInfo data = GameObject.FindObjectOfType<playerInfo>();
		Debug.Log("Tyring to send data to Server...");
		// The arguments are the sender's NetworkPlayer and then the XML string, in the same order
		// as the parameters of ServerPlayer.handlePlayerInput.
		GetComponent<NetworkView>().RPC("handlePlayerInput", RPCMode.Server, Network.player, data.Serialize());
	}
	
	public void connectToServer() {
		Debug.Log("Tyring to connect to Server...");
		Network.Connect(remoteIP, remotePort);
	}
	
	public void disconnectFromServer() {
		Debug.Log("Tyring to disconnect from the Server...");
		Network.Disconnect();
	}
	
	//
	// Unity Callbacks
	//
	public void OnConnectedToServer() {
		Debug.Log("Successfully connected to server as player " + Network.player);
	}
	
	public void OnDisconnectedFromServer(NetworkDisconnection info) {
		
	}
	
	public void OnFailedToConnect(NetworkConnectionError error) {
		Debug.Log("Failed to connect to Server: " + error);
	}
	
	/// <summary>
	/// Rows sit at start + k*delta; with start 150 and delta 30, the Disconnect button is at y =
	/// 150 + 5*30 = 300.
	/// </summary>
	public void OnGUI() {
		if(Network.peerType == NetworkPeerType.Disconnected) {
			GUI.Label(new Rect(0, start, 200, 60), "Not connected to server.");
			if(GUI.Button(new Rect(0, start + delta, 200, 60), "Connect to server")) {
				connectToServer();
			}
		} else {
			// The Connecting and Client states share the Disconnect button below, so it also shows
			// while a connection is pending.
			if(Network.peerType == NetworkPeerType.Connecting) {
				GUI.Label(new Rect(0, start + 2*delta, 200, 60), "Connecting to server...");
			} else if(Network.peerType == NetworkPeerType.Client) {
				GUI.Label(new Rect(0, start + 3*delta, 200, 60), "Connected to server.");
				GUI.Label(new Rect(0, start + 4*delta, 200, 60), "IP/port: " + Network.player.ipAddress + "/" + Network.player.port);
			}
			
			if(GUI.Button(new Rect(0, start + 5*delta, 200, 60), "Disconnect")) {
				disconnectFromServer();
			}
		}
	}
	
}
