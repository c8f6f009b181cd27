/*
 * Hands the game's events and setting lookups to the phone side through toastExample. sendMessage
 * sends the player list and the local player as JSON with an event code. getMessage answers
 * numbered queries with folders, names or values read from the settings file. One lazily made
 * instance serves every caller.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using LitJson;

// The bridge from the game to its screens: the phone side, here toastExample and GUIUnityInterface.
public class AndroidUnityInterface
{
    private static AndroidUnityInterface uinterface;

    public enum msgTypes
    {
        WAIT_THERE_TURN = -1,
        TURN_START = 1,
        TURN_CHANGE = 2,
        FIND_MASTER = 3,
        REVEAL_BOT = 4,
        PUZZLE_SCORE = 5,
        WON = 6,
        PLAYER_JOIN = 7,
        EXIT = 8,
        PLAYER_BOTS = 9
    }

    public static AndroidUnityInterface getInstance()
    {
        if (uinterface == null)
        {
            uinterface = new AndroidUnityInterface();
        }
        return uinterface;
    }

    public void sendMessage(List<playerInfo.PlayerData> players, playerInfo.PlayerData local, int code)
    {
        // Swaps local for the list's entry with the same id, so the local player's JSON matches
        // the list's copy. If no id matches, the object passed in is sent as it is; if ids repeat,
        // the last match wins.
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].id == local.id)
            {
                local = players[i];
            }
        }
        toastExample.Call("GetEvent", JsonMapper.ToJson(players), JsonMapper.ToJson(local), code);
    }

    public string getMessage(int n)
    {
        // Numbers other than 2, 3, 4, 7 and 8 give an empty string. Cases 7 and 8 read the
        // settings file on each call, so a file holding level 4 gives "4".
        switch (n)
        {
            case 2:
                return toastExample.getUserDir();
            case 3:
                return toastExample.getGameName();
            case 4:
                return toastExample.getPlayerName();
            case 7:
                return "" + getSettings().level;
            case 8:
                return "" + getSettings().maxNumber;
        }
        return string.Empty;
    }

    private GameScript.Settings getSettings()
    {
        string fileName = toastExample.getSettingsDir() + "game_settings.json";
        // A missing settings file gets its folder made and GameScript.Store called before the read
        // below, which expects the file to exist by then.
        if (!File.Exists(fileName))
        {
            Directory.CreateDirectory(toastExample.getSettingsDir());
            GameScript.Store();
        }
        return JsonMapper.ToObject<GameScript.Settings>(File.ReadAllText(fileName));
    }
}
