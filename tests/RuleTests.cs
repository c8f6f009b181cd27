/*
 * InProcess builds the host scene once, on first use, and shares it with PhoneMessagesTests. Each
 * rule test makes a fresh GameScript, tied to that scene's NetworkManager where one is needed,
 * calls the game's methods directly and checks their results.
 */
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;

// The program's own scene, built once in this process as the start builds it.
static class InProcess
{
    /// <summary>
    /// A static readonly field is set on the first use of InProcess. Building the scene adds the
    /// components and runs their Awake.
    /// </summary>
    public static readonly GameObject controller = Scene.build(false);

    public static GameScript Game()
    {
        GameScript game = new GameScript();
        game.manager = controller.GetComponent<NetworkManager>();
        return game;
    }
}

// The rules the jobs rest on, called directly.
public class RuleTests
{
    [Fact]
    public void AJoinerOfAnotherGameIsRefused()
    {
        GameScript game = InProcess.Game();
        game.getPlayerInfo().data.gamename = toastExample.getGameName();
        // Joiners are accepted only when their game name equals the local player's.
        Assert.True(game.validateUser(new playerInfo.PlayerData() { gamename = toastExample.getGameName() }));
        Assert.False(game.validateUser(new playerInfo.PlayerData() { gamename = "another game" }));
    }

    [Fact]
    public void PlayersNotInTheJoinListAreDropped()
    {
        GameScript game = InProcess.Game();
        game.players.addPlayer(new playerInfo.PlayerData() { id = 0, playername = "host" });
        game.players.addPlayer(new playerInfo.PlayerData() { id = 1, playername = "left out" });
        game.players.addPlayer(new playerInfo.PlayerData() { id = 2, playername = "also left out" });
        game.players.addPlayer(new playerInfo.PlayerData() { id = 3, playername = "guest" });
        // The join list is a JSON array of names. Players 1 and 2 are dropped, and the rest keep
        // their order.
        game.joinPlayerList("[\"host\",\"guest\"]");
        Assert.Equal(new[] { "host", "guest" }, game.jplayers.ConvertAll(p => p.playername));
    }

    [Fact]
    public void AnswersAreCheckedLeftToRightAndAnOpenOperatorIsNotSent()
    {
        // An empty player list is set before the screen is made.
        GUIUnityInterface.getInstance().list = new GUIUnityInterface.PlayerData[0];
        GameUI.StartGame screen = new GameUI.StartGame();
        // "3" parsed from JSON equals 3. 3 + 4 * 2 is worked left to right: 7 * 2 = 14, so 11 is
        // wrong. Division by zero and an empty answer both fail.
        Assert.True(screen.checkAnswer("3", screen.getArrayEquation("[\"3\"]")));
        Assert.True(screen.checkAnswer("14", new List<string>() { "3", "+", "4", "*", "2" }));
        Assert.False(screen.checkAnswer("11", new List<string>() { "3", "+", "4", "*", "2" }));
        Assert.False(screen.checkAnswer("3", new List<string>() { "3", "/", "0" }));
        Assert.False(screen.checkAnswer("", new List<string>() { "3" }));
        // A trailing operator is dropped, so ["3", "+"] gives ["3"]. An empty list gives "", and
        // "" parses to an empty list.
        Assert.Equal("[\"3\"]", screen.getEquation(new List<string>() { "3", "+" }));
        Assert.Equal("", screen.getEquation(new List<string>()));
        Assert.Empty(screen.getArrayEquation(""));
    }

    [Fact]
    public void RanksFollowScoresAndEqualScoresShareARank()
    {
        GameScript game = new GameScript();
        // Scores 1, 3, 1 and 0 give ranks 2, 1, 2 and 3. The two 1s share rank 2, and the 0 takes
        // the next rank, 3, rather than 4.
        int[] scores = { 1, 3, 1, 0 };
        for (int i = 0; i < scores.Length; i++)
        {
            playerInfo.PlayerData p = new playerInfo.PlayerData() { id = i };
            p.puz.score = scores[i];
            game.players.addPlayer(p);
        }
        game.updateRank();
        Assert.Equal(new[] { 2, 1, 2, 3 }, game.players.players.ConvertAll(p => p.puz.rank));
    }

    [Fact]
    public void PlayersGoAsXmlAndComeBackEqualAndTheScreensJsonKeepsTheSharedFields()
    {
        playerInfo.PlayerData p = new playerInfo.PlayerData() { id = 2, gamename = "g", playername = "p", turn = true, answer = 1, hints = 2, type = 1, equation = "[\"3\",\"+\",\"4\"]", ScoreDir = "d/0.json" };
        p.player = new NetworkPlayer() { index = 2, ipAddress = "127.0.0.1", port = 4242 };
        p.puz.score = 5;
        // The XML round trip is checked by serializing again and comparing text, for one player
        // and for a hash that also holds a default player.
        string xml = p.Serialize();
        Assert.Equal(xml, playerInfo.PlayerData.Deserialize(xml).Serialize());
        PlayerHash hash = new PlayerHash();
        hash.addPlayer(p);
        hash.addPlayer(new playerInfo.PlayerData());
        Assert.Equal(hash.Serialize(), PlayerHash.Deserialize(hash.Serialize()).Serialize());

        // Goes to the screen's type and back through JSON. Primitive and string fields that both
        // types share must keep their values both ways, and the player's address and port must
        // reach the screen's copy.
        GUIUnityInterface.PlayerData shown = JsonMapper.ToObject<GUIUnityInterface.PlayerData>(JsonMapper.ToJson(p));
        playerInfo.PlayerData back = JsonMapper.ToObject<playerInfo.PlayerData>(JsonMapper.ToJson(shown));
        foreach (FieldInfo f in typeof(GUIUnityInterface.PlayerData).GetFields())
        {
            FieldInfo g = typeof(playerInfo.PlayerData).GetField(f.Name);
            if (g != null && (f.FieldType.IsPrimitive || f.FieldType == typeof(string)))
            {
                Assert.Equal(g.GetValue(p), f.GetValue(shown));
                Assert.Equal(g.GetValue(p), g.GetValue(back));
            }
        }
        Assert.Equal("127.0.0.1", shown.player.ipAddress);
        Assert.Equal(4242, shown.player.port);
    }
}
