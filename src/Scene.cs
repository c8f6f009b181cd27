using UnityEngine;

// The start: builds the scene Unity would load, then runs the engine stand-in's frame loop.
// With the argument "client" the scene is Client.cs's own.
public class Scene {
	public static void Main(string[] args){
		build(args.Length > 0 && args[0].Equals("client"));
		PlayerLoop.Run();
	}
	public static GameObject build(bool client){
		GameObject controller = new GameObject("GameController");
		controller.AddComponent<NetworkView>();
		controller.AddComponent<playerInfo>();
		if(client){
			controller.AddComponent<Client>();
		}else{
			controller.AddComponent<NetworkManager>();
		}
		return controller;
	}
}
