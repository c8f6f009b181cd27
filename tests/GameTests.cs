/*
 * Plays one or two game processes through Instance. Each test clicks button captions on the
 * printed screens, then waits for text on a screen or in the error log; an expired wait throws and
 * fails the test. Join, Play and Reveal are shared steps. Each leaves the instances on the screen
 * that the next step or test clicks on, so Play calls Join first.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The jobs, played through running instances of the game as players play them.
public class GameTests
{
    /// <summary>
    /// The row of digit buttons as the text GUI prints a horizontal group. Its presence on a screen
    /// means that instance can enter numbers.
    /// </summary>
    const string DigitPad = "[0] [1] [2] [3] [4] [5] [6] [7] [8] [9]";

    // Host: Create Game; client: Join Game, Join Game; the host lists both.
    static void Join(Instance host, Instance client)
    {
        host.Click("Create Game");
        // The host must show its own entry 0 before the client tries to join; the client's entry
        // then appears as 1.
        host.WaitScreen("windows:0");
        // Both captions can be written at once because one is taken per frame. The second Join
        // Game is clicked on the screen the first one leads to.
        client.Click("Join Game", "Join Game");
        host.WaitScreen("windows:1");
    }

    // Host: Send Join List; the first turn passes to the client, who is master.
    static void Play(Instance host, Instance client)
    {
        Join(host, client);
        host.Click("Send Join List");
        // The client, who joined second, is master in the first turn, so the pad appears on its
        // screen while the host shows the waiting line.
        client.WaitScreen(DigitPad);
        host.WaitScreen("MasterMind is Entering");
    }

    // The master builds 3 + 4; after the bot's reveal the detective gets the pad.
    static void Reveal(Instance detective, Instance master)
    {
        // The test waits for the equation to show as 3 + 4 beside GO before pressing GO, so all
        // three parts are entered when it is sent.
        master.Click("3", "+", "4");
        master.WaitScreen("3 + 4 [GO]");
        master.Click("GO");
        detective.WaitScreen("Detective is answering");
    }

    [Fact]
    public void MainMenuQuitEndsTheProgram()
    {
        using (Instance game = new Instance())
        {
            game.WaitScreen("[Join Game]\n[Create Game]\n[Quit]");
            game.Click("Quit");
            // Exited waits up to 10 seconds for the process to end.
            Assert.True(game.Exited);
        }
    }

    [Fact]
    public void CreateGameJoinsTheHostMakesItsScoreFolderAndWritesDefaultSettings()
    {
        using (Instance host = new Instance())
        {
            host.Click("Create Game");
            host.WaitScreen("Player  windows:0");
            Assert.StartsWith("Create Game Menu:", host.Screen);
            Assert.True(File.Exists(Path.Combine(host.Folder, toastExample.getSettingsDir(), "game_settings.json")));
            Assert.True(Directory.Exists(Path.Combine(Instance.UserDir(host.Folder), "0")));
            // The default settings as the game logs them: level 2 and max number 5.
            host.WaitLog("\"level\":2,\"maxnumber\":5");
        }
    }

    [Fact]
    public void LevelAndMaxNumberComeFromTheSettingsFile()
    {
        // The settings file is written before the game starts, so Create Game reads level 4 and
        // max number 9 instead of writing defaults. The folder becomes the instance's working
        // folder.
        string folder = Directory.CreateTempSubdirectory("ganitguthi").FullName;
        Directory.CreateDirectory(Path.Combine(folder, toastExample.getSettingsDir()));
        File.WriteAllText(Path.Combine(folder, toastExample.getSettingsDir(), "game_settings.json"), "{\"level\":4,\"maxNumber\":9}");
        using (Instance host = new Instance("", folder))
        {
            host.Click("Create Game");
            host.WaitLog("\"level\":4,\"maxnumber\":9");
        }
    }

    [Fact]
    public void HostAloneStartsPlaysATurnAndGetsTheNext()
    {
        using (Instance host = new Instance())
        {
            host.Click("Create Game");
            host.WaitScreen("windows:0");
            host.Click("Send Join List");
            Stopwatch sent = Stopwatch.StartNew();
            host.WaitScreen(DigitPad);
            // More than 2.5 seconds pass between Send Join List and the pad; a pad shown sooner
            // fails the test.
            Assert.True(sent.Elapsed.TotalSeconds > 2.5);
            Assert.Contains("timer is 0:0\n(M WINDOWS)", host.Screen);
            host.Click("3", "+", "4");
            host.WaitScreen("3 + 4 [GO]");
            host.Click("GO");
            // With no other player, the host waits through the detective's part of the turn and
            // then gets the pad again as master. The log records the turn change.
            host.WaitScreen("MasterMind is Entering");
            host.WaitScreen(DigitPad);
            host.WaitLog("ZZrunning turn_change");
        }
    }

    [Fact]
    public void ClientJoinsLeavesAndJoinsAgain()
    {
        using (Instance host = new Instance())
        using (Instance client = new Instance())
        {
            Join(host, client);
            client.WaitLog("local id is1");
            client.Click("Disconnect Game");
            // Both parts are checked because the host's own entry must stay while the client's
            // entry 1 disappears.
            host.Wait(() => host.Screen.Contains("windows:0") && !host.Screen.Contains("windows:1"), 10, "client to be dropped");
            // One click is enough here, because after Disconnect Game the client is on a screen
            // that offers Join Game.
            client.Click("Join Game");
            host.WaitScreen("windows:1");
        }
    }

    [Fact]
    public void JoinWithNoHostIsLoggedAndTheClientGoesOn()
    {
        using (Instance client = new Instance())
        {
            client.Click("Join Game", "Join Game");
            // The failed connection is only logged; Disconnect Game still runs afterwards.
            client.WaitLog("Could not connect to server");
            client.Click("Disconnect Game");
            client.WaitLog("calling disconnect for");
        }
    }

    [Fact]
    public void DetectiveAnswersScoresAndTheNextTurnStartsAtOnceWithScoreCards()
    {
        using (Instance host = new Instance())
        using (Instance client = new Instance())
        {
            Play(host, client);
            // Score cards for both players: the host as D and the client as M.
            Assert.Contains("(D -1 WINDOWS) (M WINDOWS)", host.Screen);
            Reveal(host, client);
            // 8 is wrong for 3 + 4 and 7 is right. The score then becomes 1 with rank 1, and in
            // the next turn the host becomes M.
            host.Click("8", "GO");
            host.WaitScreen("Answer is wrong");
            host.Click("7", "GO");
            host.WaitScreen("Answer is correct");
            host.WaitScreen("(M WINDOWS) (D", 3);
            host.WaitScreen(DigitPad);
            client.WaitScreen("MasterMind is Entering");
            host.WaitLog("\"puz\":{\"score\":1,\"rank\":1}");
            // The score card is UserDir/0/0.json; it must hold one status entry and a drawable of
            // 1.
            string cardFile = Path.Combine(Instance.UserDir(host.Folder), "0", "0.json");
            string card = File.ReadAllText(cardFile);
            Assert.Single(Regex.Matches(card, "\"status\""));
            Assert.Contains("\"drawable\":1", card);
            // The client answers turn 2; in turn 3 the host's Hint keeps its score, and its right answer makes it 2.
            Reveal(client, host);
            client.Click("7", "GO");
            client.WaitScreen("MASTER --------------------\n\n" + DigitPad);
            Reveal(host, client);
            host.Click("Hint");
            host.WaitScreen("2 -- remaining");
            host.Click("7", "GO");
            // The card is rewritten after the answer, so the file is polled rather than read once.
            host.Wait(() => File.ReadAllText(cardFile).Contains("\"drawable\":2"), 10, "score card to say 2");
        }
    }

    [Fact]
    public void AnEarlierDetectiveTimeOutDoesNotCutTheNextTurnShort()
    {
        using (Instance host = new Instance())
        using (Instance client = new Instance())
        {
            Play(host, client);
            Reveal(host, client);
            host.Click("7", "GO");
            host.WaitScreen(DigitPad);
            // The host is master in turn 2 and waits 10 seconds, long enough for a detective timer
            // left from turn 1 to fire if it still ran. It then enters one digit and leaves the
            // turn to run out.
            Thread.Sleep(10000);
            host.Click("3");
            Stopwatch clicked = Stopwatch.StartNew();
            client.WaitScreen("Detective is answering", 45);
            // The client sees its answering screen only after more than 30 seconds, so no earlier
            // timer cut the master's turn short.
            Assert.True(clicked.Elapsed.TotalSeconds > 30);
            Assert.Contains("(M WINDOWS) (D", host.Screen);
            Assert.DoesNotContain("TIMEOUT Detective Timeout Turn Change", host.Log);
        }
    }

    [Fact]
    public void MasterTimeOutAfterOneDigitSendsThatNumber()
    {
        using (Instance host = new Instance())
        using (Instance client = new Instance())
        {
            Play(host, client);
            // The client is master and enters 3 with no GO. When its time runs out, 3 is still
            // sent, so the host's answer of 3 is correct.
            client.Click("3");
            host.WaitScreen("Detective is answering", 50);
            host.Click("3", "GO");
            host.WaitScreen("Answer is correct");
        }
    }

    [Fact]
    public void HintIsSpentAtMostMaxHintTimesAndReachesTheHost()
    {
        using (Instance host = new Instance())
        using (Instance client = new Instance())
        {
            Play(host, client);
            // Three hints are available at the start of the turn.
            host.WaitScreen("3 -- remaining");
            host.Click("Hint");
            // The spent hint is logged by the client and then by the host, so the count travels
            // between the players.
            client.WaitLog("\"hints\":1");
            host.WaitLog("\"hints\":1");
            Thread.Sleep(500);
            Assert.Contains("2 -- remaining", host.Screen);
            // Three more clicks would make four. The count stops at 0, and the host never logs a
            // count of 4.
            host.Click("Hint", "Hint", "Hint");
            host.WaitScreen("0 -- remaining");
            Thread.Sleep(1000);
            Assert.Contains("0 -- remaining", host.Screen);
            Assert.DoesNotContain("\"hints\":4", host.Log);
        }
    }

    [Fact]
    public void APlayerWhoComesBackIsPutBackIntoPlayOnce()
    {
        using (Instance host = new Instance())
        {
            string folder;
            // Disposing the client kills its process, but its folder is kept for the next
            // instance.
            using (Instance client = new Instance())
            {
                Play(host, client);
                folder = client.Folder;
            }
            host.WaitLog("OnPlayerDisconnected");
            // A new process in the same folder joins again. The host must log that it added back
            // an existing user exactly once.
            using (Instance again = new Instance("", folder))
            {
                again.Click("Join Game", "Join Game");
                again.WaitScreen("------------------------ MASTER --------------------");
                Thread.Sleep(1000);
                Assert.Single(Regex.Matches(host.Log, "existing user ,adding to game"));
            }
        }
    }

    [Fact]
    public void ClientSceneConnectsSendsItsPlayerInfoAndDisconnects()
    {
        // The "client" argument makes the scene run Client instead of NetworkManager.
        using (Instance host = new Instance())
        using (Instance client = new Instance("client"))
        {
            host.Click("Create Game");
            host.WaitScreen("windows:0");
            client.WaitScreen("Not connected to server.\n[Connect to server]");
            client.Click("Connect to server");
            client.WaitScreen("Connected to server.\nIP/port: 127.0.0.1/");
            client.Click("move");
            // The host logs the move as coming from player 1.
            host.WaitLog("Received move from player 1");
            client.Click("Disconnect");
            client.WaitScreen("Not connected to server.");
        }
    }
}
