/*
 * Holds an ordered list of PlayerData records and converts the whole list to and from XML through
 * one shared XmlSerializer, so a set of players can be passed as a single string.
 * PlayerUtils.getCurrentTurn walks this list in order.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using SimpleJSON;

[System.Serializable]
public class PlayerHash {
	/// <summary>
	/// addPlayer appends, so list order is insertion order, and turns are searched in that order.
	/// </summary>
	public System.Collections.Generic.List<playerInfo.PlayerData > players = new System.Collections.Generic.List<playerInfo.PlayerData >();
	
	
	
	
	/// <summary>
	/// XmlSerializer needs a public parameterless constructor to rebuild the object.
	/// </summary>
	public PlayerHash() {}
	
	static XmlSerializer serializer = new XmlSerializer(typeof(PlayerHash));
	
	
	

	
	public void addPlayer(playerInfo.PlayerData p1){
		players.Add (p1);
	}
	

	public string Serialize()
	{
		var builder = new System.Text.StringBuilder(); 
		serializer.Serialize (XmlWriter.Create (builder), this);
		
		return builder.ToString();
	}
	
	// Deserializes an xml string into a PlayerHash object
	public static PlayerHash Deserialize(string serializedData) {
		// Malformed XML makes Deserialize throw; the "as" cast gives null if the result is not a
		// PlayerHash.
		return serializer.Deserialize(XmlReader.Create(new StringReader(serializedData))) as PlayerHash;	
    }
	
	
	
	
}
