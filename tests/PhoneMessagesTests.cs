/*
 * Runs the host scene inside the test process and steps its frames by hand, while a separate
 * client Instance joins it. UnitySendMessage calls then deliver messages to the host's
 * GameController as the phone side would. The test checks each message's effect in the client's
 * log or in the host's player list.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// The phone side's messages go to the host's GameController with UnityPlayer.UnitySendMessage. The host is
// this process's own scene, run frame by frame; a client instance joins it over loopback.
public class PhoneMessagesTests
{
    /// <summary>
    /// Runs one frame about every 33 ms until done is true, and throws once the given number of
    /// seconds has passed.
    /// </summary>
    static void Frames(Func<bool> done, int seconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException("waited " + seconds + " s");
            PlayerLoop.Frame();
            Thread.Sleep(33);
        }
    }

    /// <summary>
    /// The number of player-data updates the client has logged so far.
    /// </summary>
    static int Told(Instance client)
    {
        return Regex.Matches(client.Log, "updatePlayerData data is").Count;
    }

    [Fact]
    public void GameWonBotMusicAndPuzzleDropReachThePlayers()
    {
        NetworkManager manager = InProcess.controller.GetComponent<NetworkManager>();
        // Files the host writes go into a new temporary folder. Screen printing is discarded,
        // because the text GUI writes every changed frame to Console.Out.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("ganitguthi").FullName);
        Console.SetOut(TextWriter.Null);
        try
        {
            PlayerLoop.Frame();
            UnityPlayer.UnitySendMessage("GameController", "StartServer", string.Empty);
            // After StartServer the host is the only player.
            Frames(() => manager.game.players.players.Count == 1, 5);
            using (Instance client = new Instance())
            {
                client.Click("Join Game", "Join Game");
                Frames(() => manager.game.players.players.Count == 2, 15);
                UnityPlayer.UnitySendMessage("GameController", "joinPlayerList", "[\"windows\",\"windows\"]");
                Frames(() => client.Screen.Contains("[9]"), 10);

                UnityPlayer.UnitySendMessage("GameController", "GameWon", "windows");
                Frames(() => client.Log.Contains("showing scorecard"), 5);

                // The count is taken before BotMusic1, so only an update logged after the message
                // passes.
                int told = Told(client);
                UnityPlayer.UnitySendMessage("GameController", "BotMusic1", "0");
                Frames(() => Told(client) > told, 5);

                // Sets player 1's score to 5 and rank to 2. The client must log these values, and
                // the host's list entry at index 1 must hold score 5.
                UnityPlayer.UnitySendMessage("GameController", "puzzleDrop", "{\"id\":1,\"puz\":{\"score\":5,\"rank\":2}}");
                Frames(() => client.Log.Contains("\"puz\":{\"score\":5,\"rank\":2}"), 5);
                Assert.Equal(5, manager.game.players.players[1].puz.score);
            }
        }
        finally
        {
            // Runs even when the test fails, so the network connection ends before other tests.
            Network.Disconnect();
        }
    }
}
