/*
 * Connects the game screens to the networking layer through one shared instance. Outgoing actions
 * go through sendUnityMessage, which maps an integer code to a named method call on the
 * GameController object and passes a string argument. Incoming events arrive through GetEvent,
 * which starts a coroutine on the NetworkManager. After the current frame ends, that coroutine
 * parses the JSON player list and local player into list and local, sets the turn state and drives
 * the join, create or in-game screen. manager and the screens must be assigned before events
 * arrive.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;


public class GUIUnityInterface
{

	/// <summary>
	/// Holds the local role as one of the integer states declared on the outer class (idle, join,
	/// create, wait_turn, master, detective, turn_result) and starts at idle, which is 0.
	/// </summary>
	public class GameState
	{
		public int state = idle;

		public GameState ()
		{
			state = idle;
		}
	}

	public class NetworkPlayer
	{
		public string ipAddress;
		public int port;
		public string guid;
		public string externalIP;
		public int externalPort;

		public NetworkPlayer ()
		{

		}
	}

	/// <summary>
	/// Values stored in PlayerData.type: 0 marks the hosting player and 1 a joined player.
	/// </summary>
	public static class server_type {
		public static int server = 0;
		public static int client = 1;
	}

	/// <summary>
	/// Read from JSON with LitJson in updatePlayerData and written in SerializeLocal, so the field
	/// names are the JSON keys.
	/// </summary>
	public class PlayerData
	{
		public string gamename;
		public string playername;
		public int id;
		public NetworkPlayer player;
		public bool turn;
		public int reward;
		public int timer;
		public bool timer_active;
		public int type;/* server or client */
		public bool enabled;
		public int master;
		public string equation;
		public int answer;
		public int hints;
		public int MaxHint;
		public int MasterTimeOut;
		public int DetectiveTimeOut;
		public int round;
		public int maxRound;
		public string ScoreDir;
		public puzzle puz;
	}



	/// <summary>
	/// Marked serializable for Unity; it also travels inside PlayerData.puz through LitJson.
	/// </summary>
	[System.Serializable]
	public class puzzle
	{
		public string puzzleName;
		public List<int> pieces = new List<int> ();
		public List<int> status = new List<int> ();
	}

	public class TurnInfo
	{
		private string Question;
		private string Answer;
		private string puzzle; /* puzzle json */
	}

	public GUIUnityInterface ()
	{
	}

	/// <summary>
	/// Action codes for sendUnityMessage. The same values back the unity_messages enum, so casting
	/// an enum member to int selects the matching case.
	/// </summary>
	public const int StartServer = 0;
	public const int JoinServer = 1;
	public const int JoinList = 2;
	public const int ConnectServer = 3;
	public const int StartGame = 4;
	public const int TurnEnd = 5;
	public const int Disconnect = 6;
	public const int MasterEnd = 7;
	public const int DetectiveEnd = 8;
	public const int Hint = 9;
	public const int TimeOut = 10;
	public const int Attempt = 11;
	public const int TimerStart = 12;
	public const int DetectiveStart = 13;
	public const int EndBot = 14;

	public enum unity_messages
	{
		UNITY_SEND_NICKNAME = StartServer,
		UNITY_SEND_IP = JoinServer,
		UNITY_SEND_JOIN_LIST = JoinList,
		UNITY_SEND_LEAVING_BUTTON = Disconnect,
		UNITY_SEND_EQUATION = MasterEnd,
		UNITY_SEND_STRING_TO_SERVICE = TurnEnd,
		FOOTER_SEND_SUBMIT_DIALOG = Attempt,
		BOT_SEND_DETECTIVE_ANSWER = EndBot
	}

	public enum timer
	{
		equation_display_timer,
		detective_display_timer,
		unity_connection_timer
	}

	/// <summary>
	/// Values held in GameState.state; no state here uses 6.
	/// </summary>
	public static int idle = 0;
	public static int join = 1;
	public static int create = 2;
	public static int wait_turn = 3;
	public static int master = 4;
	public static int detective = 5;
	public static int turn_result = 7;
	public static string TAG = "AndroidUnityInterface";
	/// <summary>
	/// Cleared once UpdateUI resumes after the frame and set again when it finishes, so it reads
	/// false only while an incoming event is being applied.
	/// </summary>
	public static bool updateUI = true;
	public NetworkManager manager;
	public GameUI.ScreenJoinGame joingame;
	public GameUI.ScreenCreateGame creategame;
	public GameUI.StartGame screen;
	public static GUIUnityInterface uinterface;
	public PlayerData[] list;
	public PlayerData local;
	public GameState state = new GameState ();

	/// <summary>
	/// Creates the shared instance on the first call and returns that same instance on every later
	/// call.
	/// </summary>
	public static GUIUnityInterface getInstance ()
	{
		if (uinterface == null) {
			uinterface = new GUIUnityInterface ();
		}

		return uinterface;
	}

	public string SerializeLocal ()
	{
		return LitJson.JsonMapper.ToJson (local);

	}

	public PlayerData[] getPlayerData ()
	{
		return list;
	}

	/// <summary>
	/// Each case passes args unchanged to a GameController method, and the method name can differ
	/// from the code name: JoinServer calls ConnectToServer, Disconnect calls DisconnectPlayer and
	/// Hint calls HintUpdate. StartServer ignores args and sends an empty string. Codes without a
	/// case, such as ConnectServer, do nothing.
	/// </summary>
	public void sendUnityMessage (int code, string args)
	{
		switch (code) {
		case StartServer:
			UnityPlayer.UnitySendMessage ("GameController", "StartServer", string.Empty);
			break;
		case JoinServer:
			Log.e ("ZZ", "calling JoinServer " + args + ":" + state.state);
			UnityPlayer.UnitySendMessage ("GameController", "ConnectToServer", args);
			Log.e ("ZZ", "completed JoinServer " + args + ":" + state.state);
			break;

		case JoinList:
			Log.e ("ZZ", "calling joinPlayerList");
			UnityPlayer.UnitySendMessage ("GameController", "joinPlayerList", args);
			break;

		case StartGame:
			Log.e ("ZZ", "calling StartGame");
			UnityPlayer.UnitySendMessage ("GameController", "StartGame", args);
			break;
		case TurnEnd:
			Log.e ("ZZ", "calling TurnEnd");
			UnityPlayer.UnitySendMessage ("GameController", "TurnEnd", args);
			break;
		case MasterEnd:
			Log.e ("ZZ", "calling  MasterEnd");
			UnityPlayer.UnitySendMessage ("GameController", "MasterEnd", args);
			break;
		case DetectiveEnd:
			Log.e ("ZZ", "calling DetectiveEnd");
			UnityPlayer.UnitySendMessage ("GameController", "DetectiveEnd", args);
			break;
		case Disconnect:
			Log.e ("ZZ", "calling Disconnect");
			UnityPlayer.UnitySendMessage ("GameController", "DisconnectPlayer", args);
			break;
		case Hint:
			Log.e ("ZZ", "calling Hint");
			UnityPlayer.UnitySendMessage ("GameController", "HintUpdate", args);
			break;
		case TimeOut:
			Log.e ("ZZ", "calling Timeout");
			UnityPlayer.UnitySendMessage ("GameController", "Timeout", args);
			break;
		case EndBot:
			Log.e ("ZZ", "calling EndBot");
			UnityPlayer.UnitySendMessage ("GameController", "EndBot", args);
			break;
		case Attempt:
			Log.e ("ZZ", "calling Attempt");
			UnityPlayer.UnitySendMessage ("GameController", "Attempt", args);
			break;
		case TimerStart:
			Log.e ("ZZ", "calling TimerStart");
			UnityPlayer.UnitySendMessage ("GameController", "TimerStart", args);
			break;
		case DetectiveStart:
			Log.e ("ZZ", "calling TimerStart");
			UnityPlayer.UnitySendMessage ("GameController", "DetectiveStart", args);
			break;

		}
	}



	/// <summary>
	/// Runs as a coroutine, so the event is handled after the current frame has finished rendering.
	/// Every branch first refreshes list and local from the JSON; where the screens need it, the
	/// branch then derives state from local.turn.
	/// </summary>
	IEnumerator UpdateUI (string jsonData, string jlocal, int code)
	{


		Log.e ("ZZ", "before for frame to end");
		yield return new WaitForEndOfFrame ();
		updateUI = false;
		Log.e ("ZZ", "Waiting for frame to end");

		switch (code) {
		case (int)AndroidUnityInterface.msgTypes.WAIT_THERE_TURN:
			updatePlayerData (jsonData, jlocal);
			// Only a joined player (type 1) starts the waiting screen here; the host gets no
			// screen call for this code.
			if (local != null && local.type == server_type.client) {
				state.state = wait_turn;
				Log.e ("ZZ", "Starting the client ");
				joingame.wstart ();

			}
			break;
		case (int)AndroidUnityInterface.msgTypes.TURN_START:
			Log.e (TAG, "received data is " + jsonData + "-------------" + jlocal);
			updatePlayerData (jsonData, jlocal);
			if (local != null && local.type == server_type.client) {
				state.state = wait_turn;
				Log.e ("ZZ", "Starting the client ");
				joingame.start ();
			} else if (local != null && local.type == server_type.server) {
				state.state = wait_turn;
				creategame.start ();
				Log.e ("ZZ", "Starting the server ");
			}

			// Whatever the earlier wait_turn assignment, the state ends as master when local.turn
			// is true and detective otherwise.
			if (local.turn)
				state.state = master;
			else
				state.state = detective;
			break;

		case (int)AndroidUnityInterface.msgTypes.TURN_CHANGE:
			updatePlayerData (jsonData, jlocal);
			if (local.turn)
				state.state = master;
			else
				state.state = detective;

			if (screen != null) {
				Log.e (TAG, "calling turn change " + local.turn + ":" + state.state);
				screen.TurnChange ();
			}
			break;
		case (int)AndroidUnityInterface.msgTypes.FIND_MASTER:
			updatePlayerData (jsonData, jlocal);
			if (local.turn)
				state.state = master;
			else
				state.state = detective;

			if (screen != null) {
				Log.e (TAG, "calling turn change case 3 " + local.turn + ":" + state.state);
				if (screen != null) {
					screen.DetectiveStart_Testing ();
				}
			}
			break;


		case (int)AndroidUnityInterface.msgTypes.REVEAL_BOT:
			updatePlayerData (jsonData, jlocal);

			if (local.turn)
				state.state = master;
			else
				state.state = detective;

			if (screen != null) {
				Log.e (TAG, "calling Master End" + local.turn + ":" + state.state);
				screen.MasterEnd ();
				// Only the host (type 0) starts the bot, and it does so after MasterEnd has been
				// shown.
				if (local.type == server_type.server) {
					Log.e (TAG, "calling Start Bot");
					screen.StartBot ();
					Log.e (TAG, "completed Start Bot");
				}
			}


			break;
		case (int)AndroidUnityInterface.msgTypes.PUZZLE_SCORE:
			Log.e ("ZZ", "update live puzzle");
			updatePlayerData (jsonData, jlocal);
			Log.e ("ZZ", "completed update live puzzle");
			break;

		case (int)AndroidUnityInterface.msgTypes.WON:
			Log.e ("ZZ", "showing scorecard");
			updatePlayerData (jsonData, jlocal);
			break;

		// These codes only refresh the player data; they change neither the state nor any screen.
		case (int)AndroidUnityInterface.msgTypes.PLAYER_JOIN:
		case (int)AndroidUnityInterface.msgTypes.EXIT:
		case (int)AndroidUnityInterface.msgTypes.PLAYER_BOTS:
			updatePlayerData (jsonData, jlocal);
			break;


		}

		updateUI = true;

	}

	/// <summary>
	/// manager must be set, since the coroutine runs on it. UpdateUI is private, so this is the
	/// entry point for incoming events.
	/// </summary>
	public void GetEvent (string jsonData, string jlocal, int code)
	{
		manager.StartCoroutine (UpdateUI (jsonData, jlocal, code));
	}

	/// <summary>
	/// jsonData holds an array of all players and jlocal holds the local player. Exceptions are
	/// caught and dropped: if jlocal fails to parse, list has already been replaced while local
	/// keeps its previous value.
	/// </summary>
	public void updatePlayerData (string jsonData, string jlocal)
	{
		Log.e (TAG, "updatePlayerData data is " + jsonData + "-------------" + jlocal);


		Log.e ("ZZ", "calling deSerialize " + jsonData);
		try {
			list = LitJson.JsonMapper.ToObject<PlayerData[]> (jsonData);

			local = LitJson.JsonMapper.ToObject<PlayerData> (jlocal);
			Debug.LogError ("list length is " + list.Length);

			// Logs each player's name and turn flag next to the local player's name and turn flag.
			for (int i = 0; i < list.Length; i++) {
				Log.e (TAG, "status in android is" + list [i].playername + ":" + local.playername + ":" + list [i].turn + ":" + local.turn);
			}
		} catch (System.Exception) {
		}
	}

}
