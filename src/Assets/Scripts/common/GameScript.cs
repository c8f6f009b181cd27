/*
 * Runs the game flow of a turn-based multiplayer session on Unity's legacy networking, with one
 * peer acting as server and holding the authoritative PlayerHash. Clients route requests to the
 * server with manager.RPC("getRPC", RPCMode.Server, payload, code), while the server calls
 * manager.getRPC locally and broadcasts the results with RPCMode.All. serviceRPC handles each
 * (payload, code) pair, usually by replacing players with the deserialized list and forwarding it
 * to the Android side through uinterface. The expected order is Start, then initGame, then onInit
 * (join). startGame then sends turn, and turn_start, master_end, start_bot, detective_start,
 * detective_end and turn_end or a timeout follow, and each turn_change writes the score card.
 * State shared across these calls includes players, local, score, the wait timer, increment_turn
 * and pm.
 */
using UnityEngine;
using System.Collections;

using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using System.Collections.Generic;
using LitJson;

public class GameScript
{

    /// <summary>
    /// Sends every RPC, runs the timer coroutines, and carries the playerInfo component that
    /// getPlayerInfo reads.
    /// </summary>
    public NetworkManager manager;

    /// <summary>
    /// Counts correct detective answers in the current turn. DetectiveEnd increments it, and
    /// TurnEnd and initGame reset it to 0.
    /// </summary>
    public int answer_count;

    /// <summary>
    /// Static, so every GameScript shares one interface. Start sets it. Most handlers check it for
    /// null and only log when it is missing, but initGame dereferences it without a check.
    /// </summary>
    private static AndroidUnityInterface uinterface;

    /// <summary>
    /// Holds a type value as an int (server 0, client 1). It decides whether a request is handled
    /// locally or sent to the server.
    /// </summary>
    public int stype;
    /// <summary>
    /// Moves from noinit (Start) to init (initGame) to playing (startGame). JoinRequest uses it to
    /// choose between a normal join and a rejoin.
    /// </summary>
    private Gamestate gstate;
    /// <summary>
    /// Index into players.players of the player who holds the turn, recomputed by allocateNextTurn.
    /// </summary>
    private int turn;
    /// <summary>
    /// Set by DetectiveEnd on a correct answer and consumed by allocateNextTurn when a full pass of
    /// turns completes.
    /// </summary>
    private bool increment_turn;

    public string gamename;

    public int ptype;

    /// <summary>
    /// Most serviceRPC cases reassign this field from the payload, so a reference taken from the
    /// old list no longer points into the current one.
    /// </summary>
    public PlayerHash players = new PlayerHash();

    /// <summary>
    /// Assigned the same List object as players.players in joinPlayerList. It keeps that list after
    /// players is reassigned, and JoinRequest searches it by name to recognise returning players.
    /// </summary>
    public List<playerInfo.PlayerData> jplayers = new List<playerInfo.PlayerData>();

    /// <summary>
    /// This device's player data. join_info replaces it, and the turn case refreshes it from the
    /// list by id.
    /// </summary>
    public playerInfo.PlayerData local = new playerInfo.PlayerData();

    /// <summary>
    /// Holds either the 3-second pre-turn timer or the detective timeout timer, whichever was
    /// created last. DetectiveEnd reads it to time an answer.
    /// </summary>
    private Timer wait;

    private Timer round;

    private playerInfo.ScoreCard card = new playerInfo.ScoreCard();

    /// <summary>
    /// Gets one new ScoreItem on every turn_start and turn_change. DetectiveEnd fills in the last
    /// item, and WriteScoreCard saves the whole list.
    /// </summary>
    private List<playerInfo.ScoreItem> score = new List<playerInfo.ScoreItem>();

    /// <summary>
    /// Log prefix, set to "Server-&gt;" or "Client-&gt;" by initGame. Being static, it is shared by
    /// all instances.
    /// </summary>
    public static string TAG = "";

    /// <summary>
    /// Serializes a fixed Settings object with LitJson and writes it as one line to
    /// game_settings.json. FileInfo.CreateText replaces any existing file.
    /// </summary>
    public static void Store()
    {
        Settings settings = new Settings() { GameName = "DraviRia/GanitGuthi", max_players = 4, level = 2, maxRound = 5, maxNumber = 5 };
        string json = LitJson.JsonMapper.ToJson(settings);
        Debug.LogError("settins are " + json);

        // The file name is appended directly to the directory string, with no separator added
        // here.
        string fileName = toastExample.getSettingsDir() + "game_settings.json";
        FileInfo theSourceFile = new FileInfo(fileName);
        StreamWriter writer = theSourceFile.CreateText();
        writer.WriteLine(json);
        writer.Close();
    }
    /// <summary>
    /// Tells the Android side that this player is leaving, passing the current list. Without an
    /// interface it only logs.
    /// </summary>
    public void exit()
    {
        if (uinterface != null)
        {
            uinterface.sendMessage(this.players.players, local, (int)AndroidUnityInterface.msgTypes.EXIT);
        }
        else
        {
            Debug.Log("ZZuinterface is null");
        }
    }

    /// <summary>
    /// Plain public fields, so LitJson maps them to and from JSON keys of the same names.
    /// </summary>
    public class Settings
    {
        public string GameName;
        public int max_players;
        public int level;
        public int maxRound;
        public int maxNumber;

    }
    /// <summary>
    /// server is 0 and client is 1. These values are compared with stype and with PlayerData.type.
    /// </summary>
    public enum type
    {
        server,
        client
    }
    private enum Gamestate
    {
        noinit,
        init,
        playing
    }




    /// <summary>
    /// Serializes the full score list so far and overwrites the file at local.ScoreDir. If the
    /// parent directory does not exist, nothing is written and no error is raised.
    /// </summary>
    public void WriteScoreCard()
    {
        card.score = score;
        string gameMapperdata = LitJson.JsonMapper.ToJson(card);
        FileInfo theSourceFile = new FileInfo(local.ScoreDir);
        if (theSourceFile.Directory.Exists) { 
        StreamWriter writer = theSourceFile.CreateText();
        writer.WriteLine(gameMapperdata);
        writer.Close();
        }
    }

    /// <summary>
    /// Message codes sent as the second argument of getRPC. Only the numeric values matter, not
    /// their order here, and sender and receiver must use the same values.
    /// </summary>
    private enum rpcs
    {
        join = 0,
        join_reply = 1,
        join_info = 6,
        remove = 2,
        update = 3,
        turn = 4,
        turn_start = 5,
        turn_end = 7,
        turn_result = 8,
        turn_change = 9,
        disconnect = 10,
        master_end = 11,
        detective_start = 12,
        detective_end = 13,
        update_score = 14,
        start_bot = 15,
        bot_complete = 16,
        hint_update = 18,
        game_won = 19,
        update_puzzle = 20,
        bot_music1 = 21
    }

    
    /// <summary>
    /// json is a JSON array of player names. Any current player whose name is not in it is removed
    /// and disconnected, and then the game starts. Example: players A, B, C with ["A","C"] removes
    /// B.
    /// </summary>
    public void joinPlayerList(string json)
    {
        Debug.Log(TAG + "received call " + json);
        JsonData jressult = JsonMapper.ToObject(json);
        int count = jressult.Count;

        for (int i = 0; i < this.players.players.Count; i++)
        {
            // found stays true when no array entry matches the name, which marks the player for
            // removal.
            Boolean found = true;
            for (int j = 0; j < count; j++)
            {
                Debug.Log(TAG + jressult[j].ToString());

                if (jressult[j].ToString().Equals(this.players.players[i].playername))
                {
                    found = false;
                    break;
                }
            }
            if (found)
            {
                Debug.Log(TAG + "removing player " + this.players.players[i].playername);
                removePlayer(this.players.players[i], true); //disconnect
                // removePlayer deletes the entry at this index, so the next player shifts into
                // slot i and must be checked again.
                i--;
            }
        }
        // Shares the list object rather than copying it, so later removals from players.players
        // also show up here until players is reassigned.
        this.jplayers = this.players.players;
        guievent(GameUI.guievent.start);
    }

    /// <summary>
    /// Returns the round of the first server-type player, or 0 when the list has none.
    /// </summary>
    public int getRound()
    {
        for (int i = 0; i < this.players.players.Count; i++)
        {
            if (this.players.players[i].type == (int)type.server)
            {
                return this.players.players[i].round;
            }
        }
        return 0;
    }

    /// <summary>
    /// Uses pm, the name of the player who last got the turn, to reset every turn flag and clear
    /// equation and answer. When no name matches (for example after that player left, or while pm
    /// is still empty), it falls back to allocateNextTurn.
    /// </summary>
    public void allocateTurn()//ALL iT DOES IS REUPDATES THE TURNS
    {
        Boolean found = false;
        for (int i = 0; i < this.players.players.Count; i++)
        {
            if (this.players.players[i].playername.Equals(pm))
            {
                this.players.players[i].turn = true;
                found = true;
            }
            else
            {
                this.players.players[i].turn = false;
            }
            this.players.players[i].round = getRound();
            this.players.players[i].equation = "";
            this.players.players[i].answer = -1;
        }

        if (found == false)
        {
            allocateNextTurn();// Set back on the track;
        }
    }

    /// <summary>
    /// Picks the next turn holder and the round for everyone. turn comes from
    /// PlayerUtils.getCurrentTurn, then advances by one modulo the player count. Only when turn is
    /// 0 can the round change. Example: round 3, maxRound 11 and increment_turn set gives round 5
    /// and clears the flag. Unset keeps round 3, and round 11 or more is held at maxRound.
    /// </summary>
    public void allocateNextTurn()
    {
        int round = 0;

        this.turn = PlayerUtils.getCurrentTurn(this.players);

        // With an empty list, nothing changes except the logging.
        if (this.players.players.Count > 0)
        {
            if (this.turn == 0)//All players Complete A round check to see if we finished all Rounds, else increment
            {
                round = this.players.players[0].round;
                if (round < this.local.maxRound)
                {

                    if (increment_turn)
                    {
                        round = this.players.players[0].round + 2;
                        this.increment_turn = false;

                    }
                    else
                    {
                        this.increment_turn = false;//All Players made a correct or wrong player pass the round, donot increment
                    }
                }
                else
                {
                    round = this.local.maxRound;
                } //Game has finished
            }
            else
            {
                // Between passes, every player's round is taken from the first entry, which
                // assumes all entries hold the same round.
                round = this.players.players[0].round;//players round count will be in sync do not change them
            }

            // Wraps around the list. Example: with 3 players, turn 2 becomes 0 and turn 0 becomes
            // 1.
            this.turn = (this.turn + 1) % this.players.players.Count;
            Debug.Log("TIMEOUTprevous "+this.turn+":"+round + ":" + this.local.maxRound+":"+this.players.players[0].round);

            for (int i = 0; i < this.players.players.Count; i++)
            {
                if (i == this.turn)
                {
                    this.players.players[i].turn = true;
                    pm = this.players.players[i].playername;
                    // The turn holder gets answer 3 and everyone else -1. DetectiveEnd only scores
                    // an answer of 1 from a player without the turn.
                    this.players.players[i].answer = 3;
                }
                else
                {
                    this.players.players[i].turn = false;
                    this.players.players[i].answer = -1;
                }

                this.players.players[i].round = round;
                // Keeps the finished turn's equation in prev_equation before clearing equation for
                // the new turn.
                this.players.players[i].prev_equation = this.players.players[i].equation;
                this.players.players[i].equation = "";
            }
        }
        Debug.Log("TIMEOUT changing turn " + this.turn);
    }

    public void CreateAndroid()
    {
    }


    /// <summary>
    /// Sets turn only on the entry whose name equals player1, then broadcasts game_won. Receivers
    /// stop all coroutines on manager, which ends any running timer.
    /// </summary>
    public void gameWon(string player1)
    {
        for (int j = 0; j < this.players.players.Count; j++)
        {

            if (this.players.players[j].playername.Equals(player1))
            {
                this.players.players[j].turn = true;
            }
            else
            {
                this.players.players[j].turn = false;
            }
        }
        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.game_won);
    }

    /// <summary>
    /// args is read by each receiver with int.Parse in the bot_music1 case, so it must be an
    /// integer id string.
    /// </summary>
    public void BotMusic1(string args)
    {
        manager.RPC("getRPC", RPCMode.All, args, (int)rpcs.bot_music1);

    }
    /// <summary>
    /// Must run before initGame, which calls uinterface.getMessage without a null check.
    /// </summary>
    public void Start()
    {
        this.gstate = Gamestate.noinit;

        uinterface = AndroidUnityInterface.getInstance();

        if (uinterface != null)
        {
            Debug.Log(TAG + "ZZ uinterface is not null");
        }
        else
        {
            Debug.Log(TAG + "ZZ uinterface null");
        }
    }

    /// <summary>
    /// Resets every player's puzzle rank and score to 0 before broadcasting turn. The server's own
    /// turn handling then starts the 3-second wait that leads to turnStart.
    /// </summary>
    public void startGame()
    {
        Debug.Log(TAG + ": starting game " + this.players.players.Count);
        for (int i = 0; i < this.players.players.Count; i++)
        {
            Debug.Log("ZZ starting generating puzzle" + i);
            this.players.players[i].puz.rank = 0;
            this.players.players[i].puz.score = 0;
        }

        // gstate becomes playing only after the broadcast. From then on, JoinRequest only
        // re-admits names found in jplayers.
        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.turn);
        this.gstate = Gamestate.playing;
    }

    /// <summary>
    /// An empty string changes nothing. Otherwise the string is parsed as a JSON array, and the raw
    /// string is stored as equation on every player. A single-element array must hold an integer,
    /// or int.Parse throws.
    /// </summary>
    public void updateEquation(string equation)
    {
        if (equation.Length > 0)
        {
            JsonData jressult = JsonMapper.ToObject(equation);
            int count = jressult.Count;
            int prev = 0;
            int num = 0;
            string operation = "";
            Debug.Log("starting updatequation " + count);
            if (count == 1)
            {
                prev = int.Parse(jressult[0].ToString());
            }
            else
            {
                for (int i = 0; i < count - 1; i++)
                {
                    string data = jressult[i].ToString();

                    // Even positions are read as integers with int.Parse, so a non-integer entry
                    // there throws FormatException.
                    if (i % 2 == 0)
                    {
                        num = int.Parse(data);
                        if (i == 0)
                        {
                            prev = num;
                        }
                    }
                    else
                    {
                        Debug.Log("operation is " + operation + ":" + prev + ":" + jressult[i + 1].ToString());
                        if (operation.Equals("+"))
                        {
                            prev = prev + int.Parse(jressult[i + 1].ToString());
                        }
                        if (operation.Equals("-"))
                        {
                            prev = prev - int.Parse(jressult[i + 1].ToString());

                        }
                        if (operation.Equals("*"))
                        {
                            prev = prev * int.Parse(jressult[i + 1].ToString());

                        }
                        if (operation.Equals("/"))
                        {
                            prev = prev / int.Parse(jressult[i + 1].ToString());

                        }
                    }
                    num = prev;
                }
            }
            Debug.Log("Answer is " + prev);
            for (int i = 0; i < this.players.players.Count; i++)
            {
                this.players.players[i].equation = equation;
            }
        }
    }

    /// <summary>
    /// Name of the player given the turn by allocateNextTurn and read by allocateTurn. It starts
    /// empty, which matches no player.
    /// </summary>
    private String pm = "";

    /// <summary>
    /// Broadcasts the current list with detective_start. The string argument is not read.
    /// </summary>
    public void DetectiveStart(string s)
    {
        Debug.Log(TAG+" DetectiveStart turn is ending");

        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)GameScript.rpcs.detective_start);
    }
    /// <summary>
    /// local is a LitJson string of PlayerData and hides the field of the same name inside this
    /// method. The answer is copied into the entry with the same id. The server then processes
    /// detective_end locally, while a client sends it to the server.
    /// </summary>
    public void Attempt(string local)
    {

        playerInfo.PlayerData local1 = JsonMapper.ToObject<playerInfo.PlayerData>(local);

        for (int i = 0; i < players.players.Count; i++)
        {
            if (local1.id == players.players[i].id)
            {
                players.players[i].answer = local1.answer;
            }

        }

        if (this.stype == (int)type.server)
        {
            manager.getRPC(local1.Serialize(), (int)rpcs.detective_end, new NetworkMessageInfo());

        }
        else
        {
            Debug.Log(TAG+ "answer is ending");
            manager.RPC("getRPC", RPCMode.Server, local1.Serialize(), (int)rpcs.detective_end);
        }
    }

    /// <summary>
    /// Copies the sender's puz into the matching entry and routes it under the hint_update code.
    /// The server's hint_update case then stores both hints and puz and broadcasts update.
    /// </summary>
    public void puzzleDrop(string local)
    {

        playerInfo.PlayerData local1 = JsonMapper.ToObject<playerInfo.PlayerData>(local);

        for (int i = 0; i < players.players.Count; i++)
        {
            if (local1.id == players.players[i].id)
            {
                players.players[i].puz = local1.puz;
            }

        }

        Debug.Log("puzzleDrop update us"+local);

        if (this.stype == (int)type.server)
        {
            manager.getRPC(local1.Serialize(), (int)rpcs.hint_update, new NetworkMessageInfo());

        }
        else
        {
            Debug.Log(TAG + "puzzleDrop is ending");
            manager.RPC("getRPC", RPCMode.Server, local1.Serialize(), (int)rpcs.hint_update);
        }
    }

    /// <summary>
    /// Stores the incoming hints but replaces local1.puz with the stored puzzle. The forwarded
    /// hint_update therefore carries the server's puzzle, not whatever the caller sent.
    /// </summary>
    public void HintUpdate(string local)
    {

        playerInfo.PlayerData local1 = JsonMapper.ToObject<playerInfo.PlayerData>(local);

        for (int i = 0; i < players.players.Count; i++)
        {
            if (local1.id == players.players[i].id)
            {
                players.players[i].hints = local1.hints;
                local1.puz = players.players[i].puz;
            }

        }

        Debug.Log("hint update us" + local);

        if (this.stype == (int)type.server)
        {
            manager.getRPC(local1.Serialize(), (int)rpcs.hint_update, new NetworkMessageInfo());

        }
        else
        {
            Debug.Log(TAG + "HintUpdate is ending");
            manager.RPC("getRPC", RPCMode.Server, local1.Serialize(), (int)rpcs.hint_update);
        }
    }
    /// <summary>
    /// Dense ranking by puz.score, where equal scores share a rank and the next lower score gets
    /// the next number. Example: scores 5, 5, 3 give ranks 1, 1, 2. Because prev starts at 0, a top
    /// score of 0 takes the equal branch, so all-zero scores give rank 0.
    /// </summary>
    public void updateRank()
    {
        Dictionary<int, int> cards = new Dictionary<int, int>();
        for (int i = 0; i < players.players.Count; i++)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so player ids must be
            // unique.
            cards.Add(players.players[i].id, players.players[i].puz.score);
        }



        int rank = 0;
        int prev = 0;
        // OrderByDescending is a stable sort, so players with equal scores keep their list order.
        foreach (KeyValuePair<int, int> pair in cards.OrderByDescending(pair => pair.Value))
        {
            rank++;
            for (int i = 0; i < players.players.Count; i++)
            {
                if (pair.Key == players.players[i].id)
                {
                    if (prev != players.players[i].puz.score)
                    {
                        players.players[i].puz.rank = rank;
                    }
                    else
                    {
                        rank--;
                        players.players[i].puz.rank = rank;
                    }
                    prev = players.players[i].puz.score;
                }
            }

        }
    }



    /// <summary>
    /// Scores one detective answer from pp, and only does anything for status 0. pp's entry marks
    /// the last ScoreItem as attempted and records its time. A correct answer (1) from a non-turn
    /// player becomes 2, adds a point and sets increment_turn. If every player but one holds answer
    /// 2, the turn ends.
    /// </summary>
    public void DetectiveEnd(int status, playerInfo.PlayerData pp)
    {
        if (status == 0)
        {
            
            Debug.Log(TAG + "answer count is " + this.answer_count + ":" + players.players.Count);
            int count = 0;
            for (int i = 0; i < players.players.Count; i++)
            {
                if (players.players[i].id == pp.id)
                {
                    Debug.Log(TAG + "player count is " + players.players[i].id + ":" + pp.id + ":" + score.Count);
                    int length = score.Count;
                    // Needs at least one ScoreItem already added by turn_start or turn_change. An
                    // empty list makes length - 1 equal -1 and throws.
                    score[length - 1].status = 1;
                    if(wait != null) {
                    // Time is stime minus timeLeft of the current wait timer, truncated to int,
                    // and is left unset when no timer exists.
                    score[length - 1].time = (int)(wait.stime-wait.timeLeft);
                    }
                    if (players.players[i].answer == 1 && !players.players[i].turn)
                    {
                        score[length - 1].attempts += 1;
                        this.answer_count += 1;
                        players.players[i].answer = 2;
                        this.increment_turn = true;
                        players.players[i].puz.score += 1;
                        score[length - 1].drawable = players.players[i].puz.score;
                        score[length - 1].equation = players.players[i].equation;


                        Debug.Log(TAG + "player are is " + this.answer_count);
                    }
                    if (players.players[i].answer == 1 && !players.players[i].turn)
                    {
                    score[length - 1].attempts += 1;
                    }
                }
                // Counted for every player, not only pp, so earlier correct answers in this turn
                // also count toward ending it.
                if (players.players[i].answer == 2)
                {
                    count++;
                }
            }
            updateRank();

            Debug.Log(TAG+"after ");
        Debug.Log("EEupdating puzzle");
        // Broadcast after updateRank, so every peer receives the new scores and ranks.
        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.update_puzzle);
            // Example: with 4 players, 3 answers of 2 end the turn. With 1 player, 0 >= 0 ends it
            // at once.
            if (count >= players.players.Count - 1)
            {
                if (this.stype == (int)type.server)
                {
                    Debug.LogError(TAG + "urn is ending ");
                    manager.getRPC(this.players.Serialize(), (int)rpcs.turn_end, new NetworkMessageInfo());
                }
                else
                {
                    Debug.LogError(TAG + "turn is ending");
                    manager.RPC("getRPC", RPCMode.Server, this.players.Serialize(), (int)rpcs.turn_end);
                }
            }
        }
    }

    /// <summary>
    /// Stores the equation locally, then routes master_end to the server, which answers by
    /// broadcasting start_bot.
    /// </summary>
    public void MasterEnd(string equation)
    {
        updateEquation(equation);
        if (this.stype == (int)type.server)
        {
            manager.getRPC(this.players.Serialize(), (int)rpcs.master_end, new NetworkMessageInfo());
        }
        else
        {
            manager.RPC("getRPC", RPCMode.Server, this.players.Serialize(), (int)rpcs.master_end);

        }
    }

    /// <summary>
    /// The equation argument is not read. answer_count is reset after the request is sent or
    /// handled.
    /// </summary>
    public void TurnEnd(string equation)
    {


        if (this.stype == (int)type.server)
        {
            manager.getRPC(this.players.Serialize(), (int)rpcs.turn_end, new NetworkMessageInfo());

        }
        else
        {
            manager.RPC("getRPC", RPCMode.Server, this.players.Serialize(), (int)rpcs.turn_end);
        }
        this.answer_count = 0;
    }

    /// <summary>
    /// Fetched from manager's GameObject on every call rather than cached.
    /// </summary>
    public playerInfo getPlayerInfo()
    {
        return this.manager.GetComponent<playerInfo>();
    }
    /// <summary>
    /// Copies only data and xml from p into this object's playerInfo component.
    /// </summary>
    public void updatePlayerInfo(playerInfo p)
    {
        this.getPlayerInfo().data = p.data;
        this.getPlayerInfo().xml = p.xml;
    }

    public void setGameName(string name)
    {
        this.gamename = "123";
    }
    /// <summary>
    /// Resets the player state, reads the game name, player name and root path from uinterface, and
    /// builds a new score file path. Under root+playername, numbered subdirectories are scanned and
    /// the next number is created. Example: folders 0, 1, 4 give folder 5 and file 5/0.json. A
    /// non-numeric folder or file name makes int.Parse throw.
    /// </summary>
    public void initGame(int _stype)
    {

        this.players = new PlayerHash();
        this.answer_count = 0;
        this.jplayers = new List<playerInfo.PlayerData>();
        this.local = new playerInfo.PlayerData();

        this.stype = _stype;
        string gamename = uinterface.getMessage(3);
        string playername = uinterface.getMessage(4);

        string root = uinterface.getMessage(2);
        int max = -1;
        // root and playername are concatenated directly, with no separator added.
        var dirInfo0 = new DirectoryInfo(root+playername);
        if (!dirInfo0.Exists)
        {
            dirInfo0.Create();
        }
        DirectoryInfo[] directories = dirInfo0.GetDirectories();
        foreach (DirectoryInfo directory in directories)
        {
            string directoryName = directory.Name;
            int sid = int.Parse(directoryName);
            if (sid > max)
            {
                max = sid;
            }
        }
        var dirInfo = new DirectoryInfo(dirInfo0.FullName + "/" + (max + 1));
        if (!dirInfo.Exists)
        {
            dirInfo.Create();
        }
        max = -1;
        // The folder was usually just created and holds no files, so max stays -1 and the file is
        // normally 0.json.
        FileInfo[] files = dirInfo.GetFiles("*.json");
        foreach (FileInfo file in files)
        {
            string fileName = Path.GetFileNameWithoutExtension(file.Name);
            int fid = int.Parse(fileName);
            if (fid > max)
            {
                max = fid;
            }
        }
        string finalpath = dirInfo.FullName + "/" + (max + 1) + ".json";
        Debug.LogError("aaaaaaaaaaaaa :" + dirInfo0.FullName + ":" + dirInfo.FullName + ":" + finalpath);
        Debug.LogError("Gam,e name is " + gamename + ":" + playername);
        // Only the server starts with turn set. An stype other than 0 or 1 sets none of these
        // fields, but TAG keeps its previous value.
        if (this.stype == (int)type.server)
        {
            this.getPlayerInfo().data.gamename = gamename;
            this.getPlayerInfo().data.playername = playername;
            this.getPlayerInfo().data.turn = true;
            this.getPlayerInfo().data.type = (int)type.server;
            this.getPlayerInfo().data.ScoreDir = finalpath;
            TAG = "Server->";
        }
        else if (this.stype == (int)type.client)
        {
            this.getPlayerInfo().data.gamename = gamename;
            this.getPlayerInfo().data.playername = playername;
            this.getPlayerInfo().data.turn = false;
            this.getPlayerInfo().data.type = (int)type.client;
            this.getPlayerInfo().data.ScoreDir = finalpath;
            TAG = "Client->";
        }

        this.gstate = Gamestate.init;
        Debug.Log(TAG + ":initGame:" + this.stype);
    }
    /// <summary>
    /// The server handles its own join directly through serviceRPC with a default
    /// NetworkMessageInfo. A client sends its serialized playerInfo to the server.
    /// </summary>
    public void onInit()
    {
        Debug.Log(TAG + "onInit");
        if (this.stype == (int)type.server)//server
        {
            serviceRPC(this.getPlayerInfo().Serialize(), (int)rpcs.join, new NetworkMessageInfo());
        }
        if (this.stype == (int)type.client)//client
        {
            manager.RPC("getRPC", RPCMode.Server, this.getPlayerInfo().Serialize(), (int)rpcs.join);
        }
    }

    /// <summary>
    /// Server side. The new player's id is parsed from the sender's NetworkPlayer string, and id 0
    /// is treated elsewhere as the server itself. Fixed limits are applied, and level and maxnumber
    /// are parsed from interface strings, throwing if they are not integers.
    /// </summary>
    private void JoinRequest(string xml, int code, NetworkMessageInfo info)
    {
        Debug.Log(TAG + "in RPC");
        NetworkPlayer np1 = info.sender;
        playerInfo.PlayerData p1 = playerInfo.PlayerData.Deserialize(xml);
        p1.player = np1;
        p1.id = int.Parse(np1.ToString());

        string level = uinterface.getMessage(7);
        string maxnumber = uinterface.getMessage(8);

        Debug.Log(TAG+"sender is " + np1 + ":" + p1.id + ":" + level + ":" + maxnumber);

        p1.MasterTimeOut = 30000;
        p1.DetectiveTimeOut = 30000;
        p1.MaxHint = 3;
        p1.maxRound = 11;
        p1.level = int.Parse(level);
        p1.maxnumber = int.Parse(maxnumber);

        // During play, only a name found in jplayers is handled. Any other joiner is neither added
        // nor disconnected.
        if (this.gstate == Gamestate.playing)
        {
            //join player in the middle of the game
            Debug.Log(TAG + "game has started");
            if (this.jplayers != null)
            {
                //check existing users coming back
                for (int i = 0; i < this.jplayers.Count; i++)
                {
                    if (p1.playername.Equals(this.jplayers[i].playername))
                    {
                        Debug.Log(TAG + "existing user ,adding to game");
                        if (validateUser(p1))
                        {
                            Debug.Log(TAG + "validating user");
                            JoinPlayer(p1);
                            // These two RPCs go only to the returning player, so it catches up on
                            // the current list and turn state.
                            manager.RPC("getRPC", p1.player, this.players.Serialize(), (int)rpcs.turn);
                            manager.RPC("getRPC", p1.player, this.players.Serialize(), (int)rpcs.turn_start);
                            if (p1.type != (int)type.server)
                            {
                                manager.RPC("getRPC", RPCMode.Server, this.players.Serialize(), (int)rpcs.turn_end);
                            }
                        }
                        else
                        {
                            Debug.Log(TAG + "invalid user,disconnecting");
                            if (p1.id != 0)
                            {
                                Network.CloseConnection(p1.player, true);
                            }
                        }
                        // Stops at the first name match, so a later duplicate name is never
                        // checked.
                        break;
                    }
                }
            }
        }
        else
        {
            // Before play starts, anyone whose gamename matches the server's is added, and anyone
            // else is disconnected unless their id is 0.
            Debug.Log(TAG + "game is yet to start");
            if (validateUser(p1))
            {
                Debug.Log(TAG + "validating user");
                JoinPlayer(p1);
            }
            else
            {
                Debug.Log(TAG + "invalid user,disconnecting");
                if (p1.id != 0)
                {
                    Network.CloseConnection(p1.player, true);
                }
            }
        }
    }

    /// <summary>
    /// Adds the player, sends join_info to that player alone (handled locally when the id is 0),
    /// and then broadcasts the full list as join_reply.
    /// </summary>
    private void JoinPlayer(playerInfo.PlayerData p1)
    {

        this.players.addPlayer(p1);//alloc in hash


        Debug.Log(TAG+"completed adding players");

        if (p1.id != 0)
        {
            manager.RPC("getRPC", p1.player, p1.Serialize(), (int)rpcs.join_info);
        }
        else
        {
            serviceRPC(p1.Serialize(), (int)rpcs.join_info, new NetworkMessageInfo());
        }

        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.join_reply);
    }
    /// <summary>
    /// Only non-server peers send the request. s is read with int.Parse on the server, so it must
    /// be an integer id string.
    /// </summary>
    public void DisconnectPlayer(string s)
    {

        Debug.Log("calling disconnect for " + s);
        if (this.local.type != (int)type.server)
        {
            manager.RPC("getRPC", RPCMode.Server, s, (int)rpcs.disconnect);
        }
    }

    //master disconnects this player
    public void onDisconnectedPlayer(NetworkPlayer p1)
    {
        // Removes the first entry matching the disconnected NetworkPlayer, then broadcasts the
        // updated list as join_reply.
        Debug.Log("disconnecting player " + p1.ToString());
        for (int i = 0; i < this.players.players.Count; i++)
        {
            if (PlayerUtils.checkId(p1.ToString(), this.players.players[i]))
            {
                removePlayer(this.players.players[i], true);
                break;
            }
        }
        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.join_reply);
    }

    /// <summary>
    /// Removes the first entry whose id matches p1.id. For a non-zero id, it also drops that
    /// connection's buffered RPCs and closes it, passing disconnect as the notification flag. Each
    /// successful removal broadcasts update.
    /// </summary>
    public void removePlayer(playerInfo.PlayerData p1, Boolean disconnect)
    {
        for (int i = 0; i < this.players.players.Count; i++)
        {
            if (PlayerUtils.checkId(p1.id, this.players.players[i]))
            {
                if (p1.id != 0)
                {
                    foreach (NetworkPlayer t in Network.connections)
                    {
                        Debug.Log(TAG+"closing network connection to" + p1.player.ToString() + ":" + t.ToString());
                        if (PlayerUtils.checkId(t.ToString(), p1))
                        {
                            Debug.Log(TAG+"closed network connection to" + p1.id);

                            // Buffered RPCs are removed before closing, so they are not kept for
                            // this player's connection.
                            Network.RemoveRPCs(t);
                            Network.CloseConnection(t, disconnect);
                            break;
                        }
                    }


                }
                Debug.Log(TAG+"Player " + p1.id + " disconnected.");
                this.players.players.RemoveAt(i);
                Debug.Log(TAG+"There are now " + this.players.players.Count + " players.");
                Debug.Log(TAG+"OnPlayerDisconnected " + p1.id);

                
                // Broadcasts update. Callers such as onDisconnectedPlayer and the disconnect case
                // then also broadcast join_reply.
                updateList();
                break;
            }
        }
    }

    /// <summary>
    /// Only start is handled; any other code does nothing.
    /// </summary>
    public void guievent(GameUI.guievent code)
    {
        switch (code)
        {
            case GameUI.guievent.start:
                Debug.Log(TAG+"Starting the game");
                startGame();
                break;
        }
    }

    public void updateList()
    {
        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.update);
    }
    /// <summary>
    /// Creates a 3-second Timer, attaches turnStart to its function delegate and runs it as a
    /// coroutine on manager. It replaces any earlier wait timer.
    /// </summary>
    public void waitturnStart()
    {
        wait = new Timer(TAG, 3f);
        wait.function += this.turnStart;
        manager.StartCoroutine(wait.run());
    }
    /// <summary>
    /// Broadcasts detective_start and arms the detective timeout. (DetectiveTimeOut + 1000) / 1000
    /// is integer division, so 30000 gives 31. With a single player, TimeOut runs at once and the
    /// timer is never started.
    /// </summary>
    public void botDone()
    {
        Debug.Log("TIMEOUT completed moving bot" + local.DetectiveTimeOut+":"+local.MasterTimeOut);
        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.detective_start);
        wait = new Timer("TIMEOUT ", (local.DetectiveTimeOut+1000)/1000);
        wait.function += this.TimeOut;
        if (this.players.players.Count == 1)
        {
            //skip detective
            TimeOut();
        }
        else
        {
            manager.StartCoroutine(wait.run());
        }
    }
    /// <summary>
    /// Runs when the detective timer ends: re-ranks, picks the next turn holder and broadcasts
    /// turn_change.
    /// </summary>
    public void TimeOut()
    {
        Debug.Log("TIMEOUT Detective Timeout Turn Change");
        updateRank();

        Debug.Log("TIMEOUT 1 starting aturn ");

        allocateNextTurn();

        Debug.Log("TIMEOUT 2 starting aturn ");

        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.turn_change);
    }
        /// <summary>
        /// Runs after the 3-second wait: re-ranks, picks the next turn holder and broadcasts
        /// turn_start, which adds a new ScoreItem on every peer.
        /// </summary>
        public void turnStart()
    {
        updateRank();
        Debug.Log("TIMEOUT starting aturn ");
        allocateNextTurn();

        Debug.Log("TIMEOUT starting eturn ");
        manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.turn_start);
    }

    /// <summary>
    /// Dispatches one incoming message by code. xml is a serialized player, a serialized list or an
    /// id, depending on the code. After every code, including unknown ones, updateCurrentPlayer
    /// re-links playerInfo.data to the matching list entry.
    /// </summary>
    public void serviceRPC(string xml, int code, NetworkMessageInfo m)
    {
        switch (code)
        {
            case (int)rpcs.bot_music1:
                {
                    // xml is the sending player's id, so every peer except the sender notifies its
                    // Android side. The sender itself only logs.
                    if (uinterface != null && this.local.id != int.Parse(xml))
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.PLAYER_BOTS);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }
                    break;
                }
            case (int)rpcs.join:
                {
                    Debug.Log(TAG + "received rpcs.join");
                    JoinRequest(xml, code, m);
                    break;
                }
            case (int)rpcs.join_info://confirmation to join

                {
                    // Replaces local with the server-assigned data, including the id, and makes it
                    // this peer's playerInfo data.
                    Debug.Log(TAG + "received join_info");
                    this.local = playerInfo.PlayerData.Deserialize(xml);
                    this.getPlayerInfo().data = this.local;


                    Debug.Log(TAG + "local id is" + this.local.id);
                    break;
                }
            case (int)rpcs.join_reply:
                {
                    Debug.Log(TAG + "received join_reply");
                    // validateJoin then copies this player's id from the list entry with the same
                    // name.
                    this.players = PlayerHash.Deserialize(xml);
                    this.validateJoin(this.players);
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.PLAYER_JOIN);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }

                    break;
                }
            case (int)rpcs.remove://client executed
                {
                    this.removePlayer(playerInfo.PlayerData.Deserialize(xml), true);
                    break;
                }

            case (int)rpcs.update:
                {
                    this.players = PlayerHash.Deserialize(xml);
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.PLAYER_JOIN);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }

                    break;
                }
            case (int)rpcs.turn:
                {
                    // local is refreshed from the list by id. Only the server starts the wait that
                    // leads to turnStart.
                    this.players = PlayerHash.Deserialize(xml);
                    GameUI.GameState = GameUI.state.waiturn;
                    for (int i = 0; i < this.players.players.Count; i++)
                    {
                        if (this.players.players[i].id == this.local.id)
                        {
                            this.local = this.players.players[i];
                        }
                    }
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.WAIT_THERE_TURN);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }
                    if (this.local.type == (int)type.server)
                    {
                        this.waitturnStart();
                    }
                    break;
                }
            case (int)rpcs.turn_start:
                {
                    this.players = PlayerHash.Deserialize(xml);
                    GameUI.GameState = GameUI.state.turn;
                    Debug.Log("ZZrunning turn_start");
                    // Starts a fresh ScoreItem, which DetectiveEnd fills in when this player's
                    // answer arrives.
                    score.Add(new playerInfo.ScoreItem());
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.TURN_START);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }
                    break;
                }
            case (int)rpcs.hint_update:
                {

                    // Merges hints and puz into the existing entry instead of replacing the whole
                    // list, then broadcasts update.
                    playerInfo.PlayerData local1 = playerInfo.PlayerData.Deserialize(xml);
                    for (int i = 0; i < players.players.Count; i++)
                    {
                        if (local1.id == players.players[i].id)
                        {
                            players.players[i].hints = local1.hints;
                            players.players[i].puz = local1.puz;
                        }
                    }
                    manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.update);

                    break;
                }


            case (int)rpcs.detective_end:
                {
                    // This local hides the field of the same name. The answer is stored and
                    // broadcast before DetectiveEnd scores it.
                    playerInfo.PlayerData local = playerInfo.PlayerData.Deserialize(xml);
                    for (int i = 0; i < players.players.Count; i++)
                    {
                        if (local.id == players.players[i].id)
                        {
                            players.players[i].answer = local.answer;
                        }
                    }
                    manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.update);

                    this.DetectiveEnd(0, local);
                    break;
                }
            case (int)rpcs.update_puzzle:
                {
                    this.players = PlayerHash.Deserialize(xml);
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.PUZZLE_SCORE);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }
                    break;
                }
            case (int)rpcs.turn_end:
                {
                    this.players = PlayerHash.Deserialize(xml);
                    Debug.Log("ZZrunning turn_end");
                    // Detaches TimeOut so a detective timer still running cannot change the turn a
                    // second time. wait must already be set here.
                    wait.function -= this.TimeOut;
                    for (int i = 0; i < this.players.players.Count; i++)
                    {
                        // Every answer is cleared before allocateNextTurn assigns 3 to the new
                        // turn holder.
                        this.players.players[i].answer = -1;
                    }
                    Debug.Log("TIMEOUT 3running turn_end");
                    allocateNextTurn();
                    Debug.Log("TIMEOUT 2 starting aturn ");
                    manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.turn_change);
                    break;
                }
            case (int)rpcs.detective_start:
                {
                    this.players = PlayerHash.Deserialize(xml);
                    Debug.Log("ZZrunning detective_start");
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.FIND_MASTER);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }

                    break;
                }
            case (int)rpcs.master_end:
                {
                    this.players = PlayerHash.Deserialize(xml);
                    Debug.Log("ZZrunning master_end");
                    manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.start_bot);
                    break;
                }
            case (int)rpcs.game_won:
                {
                    // Stops every coroutine started on manager, including the wait timers.
                    manager.StopAllCoroutines();
                    this.players = PlayerHash.Deserialize(xml);
                    Debug.Log("ZZrunning start_bot");
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.WON);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }
                    Debug.Log("ZZcompleted game_won");
                    break;
                }
            case (int)rpcs.start_bot:
                {
                    this.players = PlayerHash.Deserialize(xml);
                    Debug.Log("ZZrunning start_bot");
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.REVEAL_BOT);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }
                    Debug.Log("ZZstart_bot");
                    break;
                }
            case (int)rpcs.turn_change:
                {
                    this.players = PlayerHash.Deserialize(xml);
                    Debug.Log("ZZrunning turn_change " + local.playername);
                    // The card is written before the new ScoreItem is added, so the file holds the
                    // items up to the finished turn.
                    this.WriteScoreCard();
                    score.Add(new playerInfo.ScoreItem());
                    Debug.Log("ZZrunning turn_change " + local.playername);
                    if (uinterface != null)
                    {
                        uinterface.sendMessage(this.players.players, this.local, (int)AndroidUnityInterface.msgTypes.TURN_CHANGE);
                    }
                    else
                    {
                        Debug.Log("ZZuinterface is null");
                    }
                    break;
                }
            case (int)rpcs.disconnect://server
                {
                    // xml is a player id. The first matching entry is removed and the remaining
                    // list is broadcast as join_reply.
                    Debug.Log("ZZdisconnecting player " + int.Parse(xml));
                    for (int i = 0; i < this.players.players.Count; i++)
                    {
                        if (int.Parse(xml) == this.players.players[i].id)
                        {

                            removePlayer(this.players.players[i], true);

                            break;
                        }
                    }
                    manager.RPC("getRPC", RPCMode.All, this.players.Serialize(), (int)rpcs.join_reply);
                    break;
                }
        }
        // Runs after every handled code.
        updateCurrentPlayer();
    }


    /// <summary>
    /// Finds this peer's entry by player name and copies its id into playerInfo data. If several
    /// entries share the name, the last one wins.
    /// </summary>
    public void validateJoin(PlayerHash players)
    {
        Debug.Log(TAG + "validateJoin-------------------------------");
        for (int i = 0; i < players.players.Count; i++)
        {
            Debug.Log(TAG + ":player " + players.players[i].id + ": joined the game:" + this.getPlayerInfo().data.playername);
            if (this.getPlayerInfo().data.playername.Equals(players.players[i].playername))
            {
                this.getPlayerInfo().data.id = players.players[i].id;
            }
        }
        Debug.Log(TAG + "-------------------------------");
    }

    /// <summary>
    /// Returns the list entry whose id matches playerInfo data, or null when none does.
    /// </summary>
    public playerInfo.PlayerData getCurrentPlayer()
    {
        Debug.Log(TAG + "getCurrentPlayer data");
        for (int i = 0; i < this.players.players.Count; i++)
        {

            if (PlayerUtils.checkId(this.getPlayerInfo().data.id, this.players.players[i]))
            {
                return this.players.players[i];
            }
        }
        return null;
    }

    public void updateCurrentPlayer()
    {
        updateCurrentPlayer2();
    }

    /// <summary>
    /// Waits until the end of the current frame, then refreshes the current player.
    /// </summary>
    IEnumerator updatePlayers()
    {
        yield return new WaitForEndOfFrame();
        updateCurrentPlayer();
    }

    /// <summary>
    /// Makes playerInfo.data the list entry object itself, so later edits to that entry show
    /// through playerInfo until players is reassigned.
    /// </summary>
    public void updateCurrentPlayer2()
    {
        Debug.Log(TAG + "updateCurrentPlayer data");
        for (int i = 0; i < this.players.players.Count; i++)
        {

            if (PlayerUtils.checkId(this.getPlayerInfo().data.id, this.players.players[i]))
            {
                Debug.Log(TAG + "updateCurrentPlayer data " + this.getPlayerInfo().data.id + ":" + this.players.players[i].id);
                this.getPlayerInfo().data = this.players.players[i];
            }
        }
    }

    /// <summary>
    /// A join is valid only when its gamename equals the server's gamename exactly. A null gamename
    /// on this side throws.
    /// </summary>
    public Boolean validateUser(playerInfo.PlayerData p1)
    {
        Debug.LogError("validating user " + this.getPlayerInfo().data.gamename + ":" + p1.gamename);

        if (this.getPlayerInfo().data.gamename.Equals(p1.gamename))
        {
            return true;
        }
        return false;
    }
}
