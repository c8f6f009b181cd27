/*
 * Keeps one player's state on a MonoBehaviour so that other scripts can find it in the scene. data
 * holds the PlayerData record, xml holds its last serialized form, and playerPrefab is what
 * ServerPlayer spawns. PlayerData goes to and from XML through a shared XmlSerializer; Client
 * sends that XML over RPC and ServerPlayer reads it back. The nested ScoreCard, ScoreItem and
 * puzzle types carry score values. The file also declares the SimpleJSON.JSONBinaryTag enum.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using LitJson;
using System;

using System.Text;

using System.Xml;
using System.Xml.Serialization;
using System.IO;

using UnityEngine;
namespace SimpleJSON {
	public enum JSONBinaryTag{
		Array=1,
		Class=2,
		Value=3,
		IntValue=4,
		DoubleValue=5,
		BoolValue=6,
		FloatValue=7
	}
}
public class playerInfo : MonoBehaviour {
	public class ScoreCard{
		public string puzzleName;
		public List<ScoreItem> score;
		public ScoreCard(){
		}
	}
	public class ScoreItem{
		public int status;
		public int drawable;
		public int time;
		public int hint;
		public int attempts;
		public string equation;
		public ScoreItem(){
			// Time, hint and drawable start at -1, and status starts at 1.
			status=1;
			hint=-1;
			time=-1;
			drawable=-1;
			attempts=0;
		}
	}
	[System.Serializable]
	public class puzzle{
		public int score;
		public int rank;
		public puzzle(){
		}
	}


public string xml;

public PlayerData data;
	public GameObject playerPrefab;
	 
[System.Serializable]
public class PlayerData {
		private enum state{
		invalid,
		waiting,
		startgame,
		hostmenu,
		waitserver,
		waitclient,
		failconnect,
		playing
		} 
		   
		public int index;
		public int master;
		public string prev_equation;
		public string equation;
		public int answer;
		

		public string gamename;
		public string playername;
		public int id = -1;
		public NetworkPlayer player;
		
		public bool turn;
		public int reward;
		public int timer;
		public bool timer_active;
		public int type;
		public bool enabled;
		public string prevEquation;
		public int hints;
		public int MaxHint;
		public int MasterTimeOut;
		public int DetectiveTimeOut;
		public int round;
		public int maxRound;
		public string ScoreDir;

		public puzzle puz;
		public int level;
		public int maxnumber;
		public PlayerData(){
			// Defaults are three hints, round 1 of 21 and level 3; id stays -1 until assigned.
			MasterTimeOut=5000;
			DetectiveTimeOut=60000;
			MaxHint=3;
			round=1;
			maxRound=21;
			puz=new puzzle();
			level=3;
		}
		
		/// <summary>
		/// Built once and shared by all instances; only public fields and properties go into the
		/// XML.
		/// </summary>
		static XmlSerializer serializer = new XmlSerializer(typeof(PlayerData));
		
		
		
		// Serializes an object.
		public string Serialize()
		{

			var builder = new System.Text.StringBuilder(); 
			serializer.Serialize (XmlWriter.Create (builder), this);
		
			return builder.ToString();
		}
		
		// Deserializes an xml string into a PlayerData object
		public static PlayerData Deserialize(string serializedData) {
			return serializer.Deserialize(XmlReader.Create(new StringReader(serializedData))) as PlayerData;	
		}

}
	
	public playerInfo(){
	}
	private void Awake(){
	   // Fills xml as soon as the component wakes, from the data Unity has serialized onto it.
	   xml=data.Serialize();
	   Debug.Log("Serialising "+xml);
	}
	public string Serialize(){
		// Refreshes the cached xml on each call, so it matches data as of the last Serialize.
		xml=data.Serialize();
		return xml;
	}
	public void DeSerialize(string xml){
		// Replaces data with a new object; xml isn't updated until Serialize is next called.
		data = PlayerData.Deserialize(xml);
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
