/*
 * Links Unity's legacy networking to a GameScript and a GameUI. Start creates both if none was
 * assigned. ConnectToServer and StartServer put the game into client or server mode, then open the
 * connection. Unity's network callbacks then forward into GameScript. Incoming game messages
 * arrive at the getRPC method as an XML string and an integer code, which GameScript.serviceRPC
 * handles. Outgoing messages go through the two RPC overloads. The static TAG prefix in log lines
 * records which role was chosen.
 */
using UnityEngine;
using System;
using LitJson;
/// <summary>
/// Joins a and b with two spaces and writes them to the Unity error log; Timerx writes its trace
/// output through this.
/// </summary>
public static class Log{
	public static void e(String a,string  b){
		UnityEngine.Debug.LogError(a+"  "+b);
	}
}
/// <summary>
/// Unity adds a ServerPlayer beside this component when it is attached to a GameObject.
/// </summary>
[RequireComponent(typeof(ServerPlayer))]
public class NetworkManager : UnityEngine.MonoBehaviour {
	public GameScript game;
	public GameUI gameui;
	private playerInfo master;
	private int GameState;
	public GameObject localPlayerObject;
	public NetworkPlayer localPlayer; //used to identify clients from other clients
	private int playerCount;
	private string LocalAddress= "127.0.0.1";
	public string ServerAddress= "192.168.43.1";
	private int listenPort = 25000;
	private int maxClients=5;
	private bool LANOnly = true;
	public float networkUpdateIntervalMax = 0.1f;
	private float nextNetworkUpdateTime;

	public GameObject playerPrefab;
	/// <summary>
	/// Runs before Unity applies serialized inspector values, which may then replace the public
	/// ServerAddress.
	/// </summary>
	public NetworkManager(){
		
		LocalAddress = "127.0.0.1";
		ServerAddress = "127.0.0.1";
	}

	private int start = 0;
	private int delta = 30;

	public static string TAG = "NetworkManager->";
	// Use this for initialization
	void Start () {
		Screen.sleepTimeout=SleepTimeout.SystemSetting;
		Debug.Log ("Local IP Address: "+LocalAddress+":S2erver Address is "+ServerAddress);
		// If no GameScript was assigned in the inspector, one is built here, its manager is wired,
		// and its Start is called directly.
		if(game==null){
			game=new GameScript();
			game.manager=this;
			game.Start();
			 Debug.Log("Lo is null");
		}
		if(gameui==null){
			gameui=new GameUI();
			// GameUI takes its manager through a static field, unlike the instance field on
			// GameScript.
			GameUI.manager=this;
			gameui.Start();
			Debug.Log("Lo is null"+(gameui==null));
		
		}
	}
	/// <summary>
	/// These string handlers each hand their JSON text to GameScript; StartGame and EndBot ignore
	/// the argument.
	/// </summary>
	public void DisconnectPlayer(string json){
		game.DisconnectPlayer(json);
	}
	public void joinPlayerList(string json){
		game.joinPlayerList(json);
	}
	public void StartGame(string json){
		game.startGame();
	}
	public void BotMusic1(string json){
		game.BotMusic1(json);
	}
	public void EndBot(string json){
		game.botDone();
	}
	public void GameWon(string json){
		game.gameWon(json);
	}
	public void Attempt(string json){
		game.Attempt(json);
	}
	public void HintUpdate (string json){
		game.HintUpdate(json);
	}
	public void puzzleDrop(string json){
		game.puzzleDrop(json);
	}
	public void MasterEnd(string json){
		game.MasterEnd(json);
	}
	public void DetectiveEnd(string json){
		
	}
	public void DetectiveStart(string json){
		game.DetectiveStart(json);
	}
	public void TurnEnd(string json){
		game.TurnEnd(json);
	}
	//
	// Connect to server
	//
	public void ConnectToServer(string _ServerAddress)

	{
		// TAG is static, so this prefix change applies to log lines from every NetworkManager.
		TAG = "Client->";
		Debug.Log(TAG+"ConnectToServer "+_ServerAddress+":"+ServerAddress);
		// An address shorter than six characters, such as an empty string, is replaced with the
		// built-in default.
		if(_ServerAddress.Length<6)
			_ServerAddress="192.168.43.1";
		ServerAddress=_ServerAddress;
		{
			//Actually connect to server
			game.initGame((int)GameScript.type.client);
			Network.Connect (ServerAddress, listenPort);
		}
	}
	
	
	//
	// Start server
	//
	public void StartServer()
	{
		TAG = "Server->";
		Debug.Log(TAG+"StartServer");
		game.initGame((int)GameScript.type.server);
		// Allows 16 connections on listenPort with NAT punchthrough off; maxClients is read only
		// by the client-count label.
		Network.InitializeServer (16, listenPort,false);
	}
	
	#region CallBacks from Unity API
	void OnServerInitialized() {
		Debug.Log(TAG+"OnServerInitialized");
		// Starting a server and connecting as a client both end in game.onInit.
		game.onInit ();
	}
	
	void OnConnectedToServer() {
		Debug.Log(TAG+"OnConnectedToServer");
		game.onInit ();
	}
	
	void OnPlayerConnected(NetworkPlayer p) {
		Debug.Log(TAG+"OnPlayerConnected");		
	}
	/// <summary>
	/// The first overload addresses a group through RPCMode; the second sends to a single
	/// NetworkPlayer. Both pass an XML string and an integer code.
	/// </summary>
	public void RPC(string name,RPCMode mode,string xml,int code){
		
		GetComponent<NetworkView>().RPC(name,mode, xml,code);
		
	}
	public void RPC(string name,NetworkPlayer mode,string xml,int code){
		
		GetComponent<NetworkView>().RPC(name,mode, xml,code);
		
	}
	/// <summary>
	/// Unity adds the NetworkMessageInfo, which identifies the sender, and serviceRPC receives it
	/// together with the xml and code.
	/// </summary>
	[RPC]
	public void getRPC(string xml,int code,NetworkMessageInfo m)
	{
		
		game.serviceRPC(xml,code,m);
	}
	public void stopServer(){
	
		Debug.Log(TAG+"stopServer");
		Network.Disconnect();
	}
	
	
	
	void OnPlayerDisconnected(NetworkPlayer p1) {
		Debug.Log(TAG+"OnPlayerDisconnected"+p1.ToString());
		// The guard means game.onDisconnectedPlayer runs only while in the server role.
		if(Network.isServer)
			game.onDisconnectedPlayer(p1);
	}
	
	public void OnDisconnectedFromServer(NetworkDisconnection info) {
		Debug.Log(TAG+"Network server disconnected "+info.ToString());
		game.exit();
	}
	
	void OnFailedToConnect(NetworkConnectionError error) {
		Debug.Log(TAG+"Could not connect to server: " + error);
	}
	public void OnGUI(){
		// All drawing is done by GameUI, which Start has set up before the first OnGUI.
		gameui.OnGUI();
	}
	public void MasterQuestionTimerStart()
	{
	}
	public void MasterQuestionTimerEnd()
	{
	}
	public void MasterQuestionEntered(){
		
	}
	public void botMove(){
		
	}
	public void botCompleted(){
		
		
	}
	public void DetectiveTimerStart(){
		
	}
	public void DetectiveAnswer(){
		
		
	}
	public void grantReward(){
		
	}
	public void showClientInformation(){
		// Shows open connections against maxClients, for example "Clients: 2/5".
		GUI.Label(new   Rect(0, start + 4*delta, 200, 30), "Clients: " + Network.connections.Length + "/" + maxClients);
		int conectionCount = 0;
		foreach(NetworkPlayer p in Network.connections) {
			
			// Each player label uses the same row, start + 5*delta = 150 with start 0 and delta
			// 30.
			GUI.Label(new Rect(0, start + 5*delta, 200, 60), " Player from ip/port: " + p.ipAddress + "/" + p.port);
			conectionCount++;
		}
	}
	public void showServerInformation(){
		
		GUI.Label(new Rect(0, start + 3 * delta, 200, 30), "IP: " + Network.player.ipAddress + " Port: " + Network.player.port);	
		
	}
	#endregion
}
