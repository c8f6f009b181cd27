// Stand-in for the Unity engine (not Unity's code): Unity's networking, played over TCP on 127.0.0.1 with the
// BCL's sockets. The server is player 0, clients are 1, 2, ... in the order they connect; every message is
// handled on the main thread at the start of a frame, in the order sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public enum RPCMode { Server, Others, All }

	public enum NetworkPeerType { Disconnected, Server, Client, Connecting }

	public enum NetworkDisconnection { LostConnection, Disconnected }

	public enum NetworkConnectionError { NoError = 0, ConnectionFailed = 15, CreateSocketOrThreadFailure = -2 }

	public struct NetworkPlayer
	{
		public int index;
		public string ipAddress;
		public int port;

		public override string ToString() { return "" + index; }
	}

	public struct NetworkViewID
	{
		public int id;
	}

	public struct NetworkMessageInfo
	{
		public NetworkPlayer sender;
	}

	public class NetworkView : Component
	{
		static int lastID;
		internal static readonly Dictionary<int, NetworkView> views = new Dictionary<int, NetworkView>();
		public NetworkViewID viewID;

		// Ids are given in creation order, as Unity gives scene views theirs.
		public NetworkView()
		{
			viewID = new NetworkViewID() { id = ++lastID };
			views[viewID.id] = this;
		}

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			Network.send(this, name, mode == RPCMode.Server ? 0 : Network.EVERYONE, mode == RPCMode.All, args);
		}

		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			Network.send(this, name, target.index, false, args);
		}
	}

	public static class Network
	{
		class Link
		{
			public TcpClient tcp;
			public BinaryWriter writer;
			public NetworkPlayer player;
		}

		class Message
		{
			public int view, sender, to;
			public string name;
			public object[] args;
		}

		const byte WELCOME = 0, CALL = 1;
		// A message's "to" for every peer but its sender.
		internal const int EVERYONE = -1;
		static TcpListener listener;
		static readonly List<Link> clients = new List<Link>();
		static Link server;
		static int lastPlayer;
		static NetworkPlayer self;

		public static NetworkPeerType peerType { get; private set; }
		public static NetworkPlayer player { get { return self; } }
		public static bool isServer { get { return peerType == NetworkPeerType.Server; } }

		public static NetworkPlayer[] connections
		{
			get
			{
				if (peerType == NetworkPeerType.Client) return new NetworkPlayer[] { server.player };
				return clients.ConvertAll(l => l.player).ToArray();
			}
		}

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			try
			{
				// The connections limit and useNat go unused, and only the loopback address is
				// bound, so no peer on another machine can join; Unity caps incoming connections
				// at the connections count.
				listener = new TcpListener(IPAddress.Loopback, listenPort);
				listener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError("Failed to initialize network interface on port " + listenPort + ": " + e.Message);
				listener = null;
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			lastPlayer = 0;
			self = new NetworkPlayer() { index = 0, ipAddress = "127.0.0.1", port = listenPort };
			peerType = NetworkPeerType.Server;
			TcpListener l = listener;
			background(() =>
			{
				while (true)
				{
					Link link = new Link() { tcp = l.AcceptTcpClient() };
					link.writer = new BinaryWriter(link.tcp.GetStream());
					PlayerLoop.mainThread.Enqueue(() => connected(link));
					background(() => read(link));
				}
			});
			PlayerLoop.mainThread.Enqueue(() => GameObject.Broadcast("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string IP, int remotePort)
		{
			Link link = new Link() { tcp = new TcpClient(AddressFamily.InterNetwork) };
			server = link;
			peerType = NetworkPeerType.Connecting;
			background(() =>
			{
				try
				{
					link.tcp.Connect(IP, remotePort);
					link.writer = new BinaryWriter(link.tcp.GetStream());
				}
				catch (Exception)
				{
					PlayerLoop.mainThread.Enqueue(() => failed(link));
					return;
				}
				read(link);
			});
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			if (listener != null) listener.Stop();
			listener = null;
			foreach (Link l in clients) l.tcp.Close();
			clients.Clear();
			if (server != null) server.tcp.Close();
			server = null;
			peerType = NetworkPeerType.Disconnected;
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			Link link = clients.Find(l => l.player.index == target.index);
			// sendDisconnectionNotification is ignored and the socket is just closed; in Unity a
			// true value first sends the peer a notice. The server learns of the close when that
			// link's read thread fails and queues lost, which broadcasts OnPlayerDisconnected.
			if (link != null) link.tcp.Close();
		}

		// This stand-in keeps no buffered RPCs.
		public static void RemoveRPCs(NetworkPlayer playerToRemove) { }
		public static void RemoveRPCs(NetworkViewID viewID) { }

		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			// Makes a bare GameObject with only the prefab's name and a new NetworkView, on this
			// peer alone; position, rotation and group are ignored. Unity copies the prefab and
			// creates the object on every connected peer too.
			GameObject copy = new GameObject(prefab.name);
			copy.AddComponent<NetworkView>();
			return copy;
		}

		public static void Destroy(GameObject gameObject)
		{
			// Removes the object on this peer only and sends nothing, unlike Unity, which destroys
			// it on every peer.
			GameObject.scene.Remove(gameObject);
			NetworkView view = gameObject.GetComponent<NetworkView>();
			if (view != null) NetworkView.views.Remove(view.viewID.id);
		}

		static void background(ThreadStart work)
		{
			Thread t = new Thread(() => { try { work(); } catch (Exception) { } });
			t.IsBackground = true;
			t.Start();
		}

		static void connected(Link link)
		{
			IPEndPoint end = (IPEndPoint)link.tcp.Client.RemoteEndPoint;
			link.player = new NetworkPlayer() { index = ++lastPlayer, ipAddress = end.Address.ToString(), port = end.Port };
			clients.Add(link);
			post(link, WELCOME, w => w.Write(link.player.index));
			GameObject.Broadcast("OnPlayerConnected", link.player);
		}

		static void failed(Link link)
		{
			if (server != link) return;
			server = null;
			peerType = NetworkPeerType.Disconnected;
			GameObject.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
		}

		static void welcomed(Link link, int number)
		{
			if (server != link) return;
			IPEndPoint local = (IPEndPoint)link.tcp.Client.LocalEndPoint, remote = (IPEndPoint)link.tcp.Client.RemoteEndPoint;
			self = new NetworkPlayer() { index = number, ipAddress = local.Address.ToString(), port = local.Port };
			link.player = new NetworkPlayer() { index = 0, ipAddress = remote.Address.ToString(), port = remote.Port };
			peerType = NetworkPeerType.Client;
			GameObject.Broadcast("OnConnectedToServer");
		}

		static void lost(Link link)
		{
			if (clients.Remove(link))
			{
				GameObject.Broadcast("OnPlayerDisconnected", link.player);
			}
			else if (server == link)
			{
				server = null;
				peerType = NetworkPeerType.Disconnected;
				GameObject.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			}
		}

		static void read(Link link)
		{
			try
			{
				BinaryReader r = new BinaryReader(link.tcp.GetStream());
				while (true)
				{
					if (r.ReadByte() == WELCOME)
					{
						int number = r.ReadInt32();
						PlayerLoop.mainThread.Enqueue(() => welcomed(link, number));
						continue;
					}
					Message m = new Message() { view = r.ReadInt32(), sender = r.ReadInt32(), to = r.ReadInt32(), name = r.ReadString() };
					m.args = new object[r.ReadInt32()];
					for (int i = 0; i < m.args.Length; i++)
					{
						switch (r.ReadByte())
						{
							case 0: m.args[i] = r.ReadString(); break;
							case 1: m.args[i] = r.ReadInt32(); break;
							default: m.args[i] = new NetworkPlayer() { index = r.ReadInt32(), ipAddress = r.ReadString(), port = r.ReadInt32() }; break;
						}
					}
					PlayerLoop.mainThread.Enqueue(() => received(link, m));
				}
			}
			catch (Exception)
			{
				PlayerLoop.mainThread.Enqueue(() => lost(link));
			}
		}

		static void post(Link link, byte kind, Action<BinaryWriter> body)
		{
			try
			{
				lock (link)
				{
					link.writer.Write(kind);
					body(link.writer);
					link.writer.Flush();
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Network: sending to player " + link.player + " failed: " + e.Message);
			}
		}

		static void post(Link link, Message m)
		{
			post(link, CALL, w =>
			{
				w.Write(m.view);
				w.Write(m.sender);
				w.Write(m.to);
				w.Write(m.name);
				w.Write(m.args.Length);
				foreach (object arg in m.args)
				{
					if (arg is string) { w.Write((byte)0); w.Write((string)arg); }
					else if (arg is int) { w.Write((byte)1); w.Write((int)arg); }
					else
					{
						NetworkPlayer p = (NetworkPlayer)arg;
						w.Write((byte)2);
						w.Write(p.index);
						w.Write(p.ipAddress ?? "");
						w.Write(p.port);
					}
				}
			});
		}

		// to: a player's number, or EVERYONE (every peer but the caller); runHere: the caller runs it too, at once.
		internal static void send(NetworkView view, string name, int to, bool runHere, object[] args)
		{
			if (peerType != NetworkPeerType.Server && peerType != NetworkPeerType.Client)
			{
				Debug.LogError("Can't send RPC function " + name + " since no connection was started.");
				return;
			}
			Message m = new Message() { view = view.viewID.id, sender = self.index, to = to, name = name, args = args };
			if (to == self.index) runHere = true;
			else if (isServer) relay(m, null);
			else post(server, m);
			if (runHere) run(m);
		}

		// On the server: hands a message on to the clients it is meant for, but not back to where it came from.
		static void relay(Message m, Link from)
		{
			foreach (Link l in clients.ToArray())
				if (l != from && (m.to == EVERYONE || m.to == l.player.index)) post(l, m);
		}

		static void received(Link link, Message m)
		{
			if (isServer)
			{
				m.sender = link.player.index;
				relay(m, link);
				if (m.to != EVERYONE && m.to != 0) return;
			}
			run(m);
		}

		static NetworkPlayer playerOf(int number)
		{
			if (number == self.index) return self;
			if (server != null && number == 0) return server.player;
			Link link = clients.Find(l => l.player.index == number);
			return link != null ? link.player : new NetworkPlayer() { index = number };
		}

		// Calls the [RPC] method of that name on the view's GameObject, with the sender's info where it takes one.
		static void run(Message m)
		{
			NetworkView view;
			if (!NetworkView.views.TryGetValue(m.view, out view) || view.gameObject == null) return;
			foreach (Component c in view.gameObject.components.ToArray())
			{
				MethodInfo method = c.GetType().GetMethod(m.name, Object.AnyInstance);
				if (method == null || !method.IsDefined(typeof(RPC), true)) continue;
				object[] args = m.args;
				if (method.GetParameters().Length == args.Length + 1)
				{
					args = new object[args.Length + 1];
					m.args.CopyTo(args, 0);
					args[args.Length - 1] = new NetworkMessageInfo() { sender = playerOf(m.sender) };
				}
				Object.Invoke(c, method, args);
				return;
			}
			Debug.LogError("RPC call failed because the function '" + m.name + "' does not exist in any script attached to " + view.gameObject.name);
		}
	}
}
