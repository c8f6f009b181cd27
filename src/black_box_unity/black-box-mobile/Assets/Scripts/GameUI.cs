/*
 * Runs the Unity IMGUI menus and in-game screen for a multiplayer equation game, where one player
 * builds an arithmetic equation and the other players try to enter its value. The static GameState
 * selects which screen OnGUI draws on each pass. Nested classes read the GUIUnityInterface
 * singleton's state.state (idle, join, wait_turn, master, detective) to decide what to show, and
 * they send results through sendUnityMessage. Start must run before OnGUI, because it creates the
 * nested screens and registers them on uinterface. Timerx instances run on the static
 * NetworkManager and report back through each screen's TimerInterface methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class GameUI
{
    /// <summary>
    /// Assigned in Start, so OnGUI relies on Start having run first.
    /// </summary>
    private GUIUnityInterface uinterface;
    /// <summary>
    /// Must be assigned before Start, which copies it into uinterface.manager. OnGUI also uses it
    /// to run coroutines and to read the server address, and every Timerx is given it.
    /// </summary>
    public static NetworkManager manager = null;
    /// <summary>
    /// It is static so the nested screens (ScreenCreateGame.start, ScreenJoinGame.start) can switch
    /// the screen OnGUI draws without holding a GameUI reference.
    /// </summary>
    public static state GameState;
    ScreenJoinGame joingame;
    ScreenCreateGame createGame;
    StartGame startgame;
    /// <summary>
    /// Set to true the first time tchange runs TurnChange, after which tchange does nothing. No
    /// code here sets it back to false.
    /// </summary>
    bool sflag = false;
    string stringToEdit = string.Empty;

    public GameUI()
    {

    }
    /// <summary>
    /// Only mainmenu, joinmenu, hostmenu and startgame have a branch in OnGUI, so any other value
    /// draws an empty screen.
    /// </summary>
    public enum state
    {
        mainmenu = 1, idle = 0, joinmenu = 2, hostmenu = 3, startgame = 4, waiturn = 5, turn = 6
    }
    /// <summary>
    /// guiEventService handles start, the only member.
    /// </summary>
    public enum guievent
    {
        start = 0
    };
    /// <summary>
    /// Registers itself on uinterface.creategame when constructed. Its start method moves the game
    /// to the in-game screen only when the player already has a wait or role state.
    /// </summary>
    public class ScreenCreateGame
    {
        private GUIUnityInterface uinterface;
        public static string TAG = "ScreenCreateGame->";
        public ScreenCreateGame()
        {
            uinterface = GUIUnityInterface.getInstance();
            uinterface.creategame = this;
        }
        public void start()
        {
            Log.e(TAG, "Starting game " + uinterface.state.state + ":" + GUIUnityInterface.wait_turn);
            // A player who is waiting, detective or master has joined a game, so only those states
            // switch GameState; idle or join leaves the current screen in place.
            if (uinterface.state.state == GUIUnityInterface.wait_turn || uinterface.state.state == GUIUnityInterface.detective || uinterface.state.state == GUIUnityInterface.master)
            {
                Log.e(TAG, "calling start game ");
                GameUI.GameState = state.startgame;
            }
        }
    }
    /// <summary>
    /// Join-flow screen with one shared instance from getInstance. Three independent flags choose
    /// the status labels drawn by onGUI, and utimer is the connection timer that RetryC creates.
    /// </summary>
    public class ScreenJoinGame : Timerx.TimerInterface
    {
        public static GameUI.ScreenJoinGame joingame;
        public static string TAG = "JoinGame";
        GUIUnityInterface uinterface;

        private bool showStartingGameDialog_flag = false;
        private bool hostingGameDialog_flag = false;
        private bool errorJoiningGame_flag = false;

        /// <summary>
        /// Every method that leaves or advances the join flow stops utimer first, so a stale
        /// connection timer cannot fire Cancel later.
        /// </summary>
        Timerx timer = null, utimer = null;
        public ScreenJoinGame()
        {
            uinterface = GUIUnityInterface.getInstance();
        }
        public void Complete(int id)
        {

        }
        public void End(int id)
        {

        }
        /// <summary>
        /// Starts a new join attempt through RetryC.
        /// </summary>
        public void Retry()
        {
            RetryC();
        }
        /// <summary>
        /// Timer callback, and it ignores id. It stops the connection timer and shows the join
        /// error label; the joining and waiting labels stay as they were.
        /// </summary>
        public void Cancel(int id)
        {
            if (utimer != null)
            {
                utimer.stop();
            }
            errorJoiningGame(true);
        }
        public bool runTask(int id, int Counter)
        {
            return false;
        }

        /// <summary>
        /// Creates the instance on first call and returns the same object afterwards; GameUI.Start
        /// stores this instance on uinterface.joingame.
        /// </summary>
        public static ScreenJoinGame getInstance()
        {
            if (joingame == null)
            {
                joingame = new ScreenJoinGame();
            }
            return joingame;
        }
        public void showStartingGameDialog(bool flag)
        {
            showStartingGameDialog_flag = flag;
        }

        public void hostingGameDialog(bool flag)
        {
            hostingGameDialog_flag = flag;
        }

        public void errorJoiningGame(bool flag)
        {
            errorJoiningGame_flag = flag;
        }
        
        /// <summary>
        /// Each flag is checked on its own, so several labels can show together, for example the
        /// error label next to the joining label after a timeout.
        /// </summary>
        public void onGUI()
        {
            if (hostingGameDialog_flag)
            {
                GUILayout.Label("Attempting to join the Game");
            }
            if (showStartingGameDialog_flag)
            {
                GUILayout.Label("Waiting for the Host To Start The Game");
            }
            if (errorJoiningGame_flag)
            {
                GUILayout.Label("Error in joining Game");
            }
        }
        /// <summary>
        /// Resets the local role state to idle before notifying, then hides both progress labels.
        /// If local is missing it only logs, and no leave message is sent.
        /// </summary>
        public void LeaveGame()
        {

            uinterface.state.state = GUIUnityInterface.idle;
            Log.e(TAG, "uinterface state is" + uinterface.state.state);
            showStartingGameDialog(false);
            hostingGameDialog(false);
            if (utimer != null)
            {
                utimer.stop();
            }
            if (uinterface != null && uinterface.local != null)
            {
                // The local player's id is sent as a string payload.
                uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.UNITY_SEND_LEAVING_BUTTON, "" + uinterface.local.id);
            }
            else
            {
                Log.e(TAG, "uinterface is null");
            }
        }

        /// <summary>
        /// Stops any earlier connection timer before creating a new one so that only one runs. It
        /// then shows the joining label and marks the state as join. GameUI.manager must be set,
        /// because the timer is given it.
        /// </summary>
        public void RetryC()
        {
            if (utimer != null)
            {
                utimer.stop();
            }
            utimer = new Timerx(1000, 20000, 4000, this, (int)GUIUnityInterface.timer.unity_connection_timer, GameUI.manager);
            utimer.start();
            hostingGameDialog(true);
            uinterface.state.state = GUIUnityInterface.join;
        }

        /// <summary>
        /// Same as start, except GameState is not changed, so the current screen stays.
        /// </summary>
        public void wstart()
        {
            Log.e("ZZ", "changing screen " + uinterface.state.state + ":" + GUIUnityInterface.wait_turn);
            if (uinterface.state.state == GUIUnityInterface.wait_turn)
            {
                errorJoiningGame(false);
                hostingGameDialog(false);
                showStartingGameDialog(true);
                if (utimer != null)
                {
                    utimer.stop();
                }
            }
        }
        /// <summary>
        /// Acts only once the state is wait_turn. It swaps the joining label for the
        /// waiting-for-host label, stops the connection timer and moves to the startgame screen.
        /// While the state is still wait_turn, that screen keeps drawing these labels.
        /// </summary>
        public void start()
        {
            Log.e("ZZ", "changing screen " + uinterface.state.state + ":" + GUIUnityInterface.wait_turn);
            if (uinterface.state.state == GUIUnityInterface.wait_turn)
            {
                errorJoiningGame(false);
                hostingGameDialog(false);
                showStartingGameDialog(true);
                if (utimer != null)
                {
                    utimer.stop();
                }
                GameUI.GameState = state.startgame;
            }
        }
    }
    /// <summary>
    /// In-game screen for both roles. Each *_flag field shows its section only when it is 0; any
    /// other value hides it. sum holds the master's equation tokens and sum1 holds the digits a
    /// detective enters. Button clicks go through onClick, which changes the flags that masterUI
    /// reads on the next pass.
    /// </summary>
    public class StartGame : Timerx.TimerInterface
    {
        GUIUnityInterface uinterface;
        public static string TAG = "StartGame-->";
        /// <summary>
        /// Per-turn limits; updateGameParams raises choicesize on each turn change.
        /// </summary>
        GameParams params1 = new GameParams();
        List<string> sum = new List<string>();
        List<string> sum1 = new List<string>();
        bool onclick = false;
        string detsum = string.Empty;
        /// <summary>
        /// 1 (hidden) for every section at construction, so nothing in the master or detective
        /// areas is drawn until a role method sets flags.
        /// </summary>
        int numberLayout_flag = 1;
        int operatorLayout_flag = 1;
        int footerDisplay_flag = 1;
        int goButton_flag = 1;
        int relativewaitfordetectives_flag = 1;
        int myLinearLayout_flag = 1;
        int relativedetectives_answers_flag = 1;
        int relativemastermind_flag = 1;
        int masterEquationDisplay_flag = 1;
        /// <summary>
        /// Written in minutes:seconds form by runTask, and reset to "0:0" by TimerStop.
        /// </summary>
        string txttimer = "0:0";
        string res = string.Empty;
        public string sumstring = string.Empty;

        /// <summary>
        /// Selects the timeout used in TimerStart and the branch taken in Cancel. 0 means the
        /// master has not pressed GO, and 1 means GO was pressed.
        /// </summary>
        int test_flag = 0;

        /// <summary>
        /// 0 shows the correct-answer label, 1 the wrong-answer label, and the initial 2 shows
        /// neither.
        /// </summary>
        int showSubmitDialog_flag = 2;
        /// <summary>
        /// Becomes false after a digit and true after an operator; in this file it is only written
        /// to the log.
        /// </summary>
        bool buttons = true;
        int timeoutDialog_flag = 1;
        /// <summary>
        /// clock_timer serves equation_display_timer and test_timer serves detective_display_timer,
        /// so each id has its own timer.
        /// </summary>
        Timerx clock_timer = null, test_timer = null;
        public StartGame()
        {
            uinterface = GUIUnityInterface.getInstance();
        }
        public void Complete(int id)
        {

        }
        public void goButton(int status)
        {
            goButton_flag = status;
        }
        public void numberLayout(int status)
        {
            numberLayout_flag = status;
        }
        public void operatorLayout(int status)
        {
            operatorLayout_flag = status;
        }
        /// <summary>
        /// The bool is inverted into the flag convention: true gives 0, which shows the hint
        /// footer.
        /// </summary>
        public void footerDisplay(bool status)
        {
            if (status)
            {
                footerDisplay_flag = 0;
            }
            else
            {
                footerDisplay_flag = 1;
            }
        }
        public void relativewaitfordetectives(int status)
        {
            relativewaitfordetectives_flag = status;
        }

        public void myLinearLayout(int status)
        {
            myLinearLayout_flag = status;
        }
        public void relativedetectives_answers(int status)
        {
            relativedetectives_answers_flag = status;
        }
        public void relativemastermind(int status)
        {
            relativemastermind_flag = status;
        }

        public void masterMindEntering(bool status)
        {
            if (status)
            {
                relativemastermind(0);
            }
            else
            {
                relativemastermind(1);
            }
        }
        public void waitingForDetectives(bool status)
        {
            if (status)
            {
                relativewaitfordetectives(0);
            }
            else
            {
                relativewaitfordetectives(1);
            }
        }
        /// <summary>
        /// The answer pad and the waiting-for-detectives label are exclusive: showing one hides the
        /// other.
        /// </summary>
        public void detectiveAnswering(bool status)
        {
            if (status)
            {
                relativedetectives_answers(0);
                waitingForDetectives(false);

            }
            else
            {
                relativedetectives_answers(1);
                waitingForDetectives(true);
            }
        }

        /// <summary>
        /// true shows the digit row and the equation row but hides operators and GO, so the master
        /// must start with a digit. false hides all master input, using 2 as a hidden value.
        /// </summary>
        public void masterButtonsDisplay(bool status)
        {
            if (status)
            {
                numberLayout(0);
                operatorLayout(1);
                goButton(1);
                myLinearLayout(0);
                relativewaitfordetectives(1);

            }
            else
            {
                numberLayout(2);
                operatorLayout(2);
                goButton(1);
                myLinearLayout(1);
                relativewaitfordetectives(1);

            }
        }
        public void masterEquationDisplay(bool status)
        {
            if (status)
            {
                this.masterEquationDisplay_flag = 0;
            }
            else
            {
                masterEquationDisplay_flag = 1;
            }
        }
        
        /// <summary>
        /// Rebuilds the whole screen on every OnGUI pass. A clicked button only records a TAG, and
        /// onClick runs after every section is emitted, so its flag changes cannot alter which
        /// controls are emitted partway through this pass. The local TAG hides the static TAG.
        /// </summary>
        public void masterUI()
        {
            string TAG = string.Empty;
            updateStatus();
            GUILayout.Label("------------------------ STATUS --------------------");
            if (relativewaitfordetectives_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Label("Waiting for detectives to complete");
                GUILayout.Space(16);
            }
            if (relativemastermind_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Label("MasterMind is Entering");
                GUILayout.Space(16);
            }
            if (timeoutDialog_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Label("TimeOut has  occured");
                GUILayout.Space(16);
            }
            GUILayout.Label("------------------------ STATUS END--------------------");
            GUILayout.Label("------------------------ DETECTIVE --------------------");
            if (showSubmitDialog_flag == 0 || showSubmitDialog_flag == 1)
            {
                GUILayout.Space(16);
                if (showSubmitDialog_flag == 0)
                {
                    GUILayout.Label("Answer is correct");
                }
                else
                {
                    GUILayout.Label("Answer is wrong");
                }
                GUILayout.Space(16);
            }
            if (relativedetectives_answers_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Label("Detective is answering");
                GUILayout.Label("Answer is " + detsum);

                // Detective digits are tagged "00" to "09", which onClick keeps apart from the
                // master's "0" to "9".
                GUILayout.BeginHorizontal("nums");
                for (int i = 0; i < 10; i++)
                {
                    if (GUILayout.Button("" + i))
                    {
                        TAG = "" + 0 + i;
                        Log.e("------------", "TAG is " + TAG);
                    }
                }
                if (GUILayout.Button("GO"))
                {
                    TAG = "imageButtonSubmit";
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(16);
            }
            GUILayout.Label("------------------------ DETECTIVE END --------------------");
            GUILayout.Label("------------------------ MASTER --------------------");
            // Editable equation row; its GO button appears only after goButton(0), which onClick
            // calls once three tokens are entered.
            if (myLinearLayout_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Space(16);
                if (sum.Count > 0)
                {
                    GUILayout.BeginHorizontal("eq1");
                    for (int i = 0; i < sum.Count; i++)
                    {
                        GUILayout.Label(""+ sum[i]);
                    }
                    if (goButton_flag == 0)
                    {
                        if (GUILayout.Button("GO"))
                        {
                            TAG = "GO";
                        }
                    }
                    GUILayout.EndHorizontal();
                }
            }
            // Read-only copy of the same tokens, shown after GO or while detectives answer.
            if (masterEquationDisplay_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Space(16);
                if (sum.Count > 0)
                {
                    GUILayout.BeginHorizontal("eq1");
                    for (int i = 0; i < sum.Count; i++)
                    {
                        GUILayout.Label(""+ sum[i]);
                    }
                    GUILayout.EndHorizontal();
                }
            }
            if (numberLayout_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Space(16);
                GUILayout.BeginHorizontal("nums");

                    for (int i = 0; i < 10; i++)
                    {
                        if (GUILayout.Button("" + i))
                        {
                            TAG = "" + i;
                        }
                    }
                GUILayout.EndHorizontal();
            }
            if (operatorLayout_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Space(16);
                GUILayout.BeginHorizontal("operators");

                    if (GUILayout.Button("+"))
                    {
                        TAG = "+";
                    }
                    if (GUILayout.Button("-"))
                    {
                        TAG = "-";
                    }
                    if (GUILayout.Button("*"))
                    {
                        TAG = "*";
                    }
                    if (GUILayout.Button("/"))
                    {
                        TAG = "/";
                    }
                GUILayout.EndHorizontal();
            }
            GUILayout.Label("------------------------ MASTER END --------------------");
            GUILayout.Label("------------------------ FOOTER START --------------------");
            if (footerDisplay_flag == 0)
            {
                GUILayout.Space(16);
                GUILayout.Space(16);
                updateHints();
                GUILayout.BeginHorizontal("footer");

                    if (GUILayout.Button("Hint"))
                    {
                        TAG = "hint";
                    }
                GUILayout.EndHorizontal();
            }
            GUILayout.Label("------------------------ FOOTER END --------------------");

            if (TAG.Length > 0)
            {
                onClick(TAG);
            }
        }
        /// <summary>
        /// Returns at most the first 8 characters, upper-cased. For example "playerone" gives
        /// "PLAYERON", and "bob" gives "BOB".
        /// </summary>
        public string truncateText(string x)
        {
            int lsize = 8;
            if (x.Length <= lsize)
            {
                lsize = x.Length;
            }
            // Truncate name
            return x.ToUpper().Substring(0, lsize);
        }

        /// <summary>
        /// Copies the timeouts and hint cap from the local player data, then adds 2 to choicesize,
        /// capped at maxChoicesize. Starting from 3, successive calls give 5, 7, and so on up to
        /// 21.
        /// </summary>
        public void updateGameParams()
        {
            this.params1.master_timeout = uinterface.local.MasterTimeOut;
            this.params1.detective_timeout = uinterface.local.DetectiveTimeOut;
            this.params1.maxHintSize = uinterface.local.MaxHint;
            this.params1.choicesize = this.params1.choicesize + 2;
            if (this.params1.choicesize > this.params1.maxChoicesize)
            {
                this.params1.choicesize = this.params1.maxChoicesize;
            }
        }

        public void showSubmitDialog(int status)
        {
            showSubmitDialog_flag = status;
        }

        /// <summary>
        /// hints counts hints used; values 0 to 3 map to 3 down to 0 remaining, and any other value
        /// draws no label. The labels are fixed and do not depend on maxHintSize.
        /// </summary>
        public void updateHints()
        {
            if (uinterface.local.hints == 0)
            {
                GUILayout.Label("3 -- remaining");
            }
            else if (uinterface.local.hints == 1)
            {
                GUILayout.Label("2 -- remaining");
            }
            else if (uinterface.local.hints == 2)
            {
                GUILayout.Label("1 -- remaining");
            }
            else if (uinterface.local.hints == 3)
            {
                GUILayout.Label("0 -- remaining");
            }
        }
        /// <summary>
        /// Empties the master's tokens and shows the equation row; choicesize is only logged.
        /// </summary>
        public void resetEquation(int choicesize)
        {
            sum.Clear();
            this.myLinearLayout(0);
            Log.e("ZZ", "resetEquation " + choicesize);
        }
        /// <summary>
        /// Stops both display timers and clears per-turn state, then grows choicesize and sets the
        /// layout for the local role. A detective sees the hint footer and the master-entering
        /// label. The master gets the digit row with an empty equation and no footer.
        /// </summary>
        public void TurnChange()
        {
            TimerStop((int)GUIUnityInterface.timer.equation_display_timer);
            TimerStop((int)GUIUnityInterface.timer.detective_display_timer);
            buttons = true;
            this.test_flag = 0;
            this.sumstring = string.Empty;
            updateGameParams();
            Log.e("ZZ", "changing turn " + uinterface.state.state + ":" + params1.choicesize);
            if (uinterface.state.state == GUIUnityInterface.detective)
            {
                masterButtonsDisplay(false);
                detectiveAnswering(false);
                footerDisplay(true);
                masterMindEntering(true);
            }
            else if (uinterface.state.state == GUIUnityInterface.master)
            {
                masterButtonsDisplay(true);
                resetEquation(params1.choicesize);
                detectiveAnswering(false);
                footerDisplay(false);
                masterMindEntering(false);
            }
        }
        /// <summary>
        /// Handles the TAG recorded by masterUI. The groups are: master tokens ("0" to "9" and
        /// operators), GO, detective digits ("00" to "09"), detective submit, and hint.
        /// </summary>
        public void onClick(string tag)
        {
            if (tag.Equals("" + 0) || tag.Equals("" + 1) || tag.Equals("" + 2) || tag.Equals("" + 3) || tag.Equals("" + 4)
                || tag.Equals("" + 5) || tag.Equals("" + 6) || tag.Equals("" + 7) || tag.Equals("" + 8) || tag.Equals("" + 9)
                || tag.Equals("/") || tag.Equals("*") || tag.Equals("-") || tag.Equals("+"))
            {
                // Once the equation holds choicesize tokens, further taps only hide both input
                // rows.
                if (sum.Count >= params1.choicesize)
                {
                    numberLayout(1);
                    operatorLayout(1);
                    onclick = false;
                    return;
                }
                if (tag.Equals("" + 0) || tag.Equals("" + 1) || tag.Equals("" + 2) || tag.Equals("" + 3) || tag.Equals("" + 4)
                || tag.Equals("" + 5) || tag.Equals("" + 6) || tag.Equals("" + 7) || tag.Equals("" + 8) || tag.Equals("" + 9))
                {
                    if (buttons == true)
                    {
                        buttons = false;
                    }
                }
                if (tag.Equals("/") || tag.Equals("*") || tag.Equals("-") || tag.Equals("+"))
                {
                    if (buttons == false)
                    {
                        buttons = true;
                    }
                }
                Debug.LogError("ZZ Buttons is " + tag + ":" + buttons + ":" + sum.Count);
                sum.Add(tag);

                // Digits and operators alternate. After an odd count (a digit was just added) the
                // operator row shows, and after an even count the digit row shows. With choicesize
                // 5: "3", "+", "4" enables GO at count 3, then "*" and "2" reach 5 and both rows
                // hide.
                if (sum.Count % 2 == 0)
                {
                    numberLayout(0);
                    operatorLayout(1);
                }
                else
                {
                    numberLayout(1);
                    operatorLayout(0);
                }

                // The first token starts the equation timer with test_flag 0, which makes
                // TimerStart pick the detective timeout.
                if (sum.Count == 1)
                {
                    test_flag = 0;
                    TimerStart((int)GUIUnityInterface.timer.equation_display_timer);
                }
                if (sum.Count >= 3)
                {
                    goButton(0);
                }
                if (sum.Count >= params1.choicesize)
                {
                    numberLayout(1);
                    operatorLayout(1);
                }
            }
            else if (tag.Equals("GO"))
            {
                // getEquation drops a trailing operator. Both branches set test_flag to 1 and call
                // Cancel directly, so the equation is sent at once without waiting for the timer
                // and no timeout label is shown.
                string res = getEquation(sum);
                masterButtonsDisplay(false);
                detectiveAnswering(false);
                footerDisplay(true);
                masterMindEntering(false);
                masterEquationDisplay(true);
                this.TimerStop((int)GUIUnityInterface.timer.equation_display_timer);
                if (res.Length > 0)
                {
                    this.test_flag = 1;
                    Cancel((int)GUIUnityInterface.timer.equation_display_timer);

                }
                else
                {
                    this.test_flag = 1;
                    Cancel((int)GUIUnityInterface.timer.equation_display_timer);
                }
            }
            else if(tag.Equals("00") || tag.Equals("01")
                || tag.Equals("02") || tag.Equals("03")
                || tag.Equals("04") || tag.Equals("05")
                || tag.Equals("06") || tag.Equals("07") 
                || tag.Equals("08") || tag.Equals("09")){

                // Strips the leading "0" and appends the digit, then rebuilds detsum from every
                // digit so far. For example "01" then "02" gives "12".
                string num = tag;
                string re = num.Substring(1, num.Length - 1);
                sum1.Add(re);
                detsum = string.Empty;
                for (int i = 0; i < sum1.Count; i++)
                {
                    detsum = detsum + sum1[i];
                }
            }
            else if (tag.Equals("imageButtonSubmit"))
            {
                // Evaluates sumstring, the JSON equation set by DetectiveStart_Testing or
                // StartBot, against the typed digits. It then sends the serialized local player
                // with answer set to 1 or 0. The typed digits are cleared whatever the outcome.
                string result = detsum;
                List<string> listequ = getArrayEquation(sumstring);
                bool ans = checkAnswer(result, listequ) ;
                this.footerDisplay(true);
                this.masterButtonsDisplay(false);

                if (ans)
                {
                    uinterface.local.answer = 1;
                    uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.FOOTER_SEND_SUBMIT_DIALOG, HintUpdate());
                    showSubmitDialog(0);
                    masterButtonsDisplay(false);
                    detectiveAnswering(false);
                    footerDisplay(true);
                    masterMindEntering(false);
                    masterEquationDisplay(true);
                }
                else
                {
                    uinterface.local.answer = 0;
                    uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.FOOTER_SEND_SUBMIT_DIALOG, HintUpdate());
                    showSubmitDialog(1);
                }
                    
                sum1.Clear();
                detsum = string.Empty;
            }
            else if (tag.Equals("hint"))
            {
                // Allows a hint only while the used count is below maxHintSize, which comes from
                // the local player data.
                if (uinterface.local.hints < params1.maxHintSize)
                {
                    uinterface.local.hints = uinterface.local.hints + 1;
                    uinterface.sendUnityMessage(GUIUnityInterface.Hint, HintUpdate());
                }
            }
            onclick = false;
        }

        /// <summary>
        /// The serialized local player data is the payload for submit and hint messages.
        /// </summary>
        public string HintUpdate()
        {
            return uinterface.SerializeLocal();
        }
        public void EndBot()
        {
            uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.BOT_SEND_DETECTIVE_ANSWER, string.Empty);
        }
        /// <summary>
        /// Evaluates strictly left to right with no operator precedence: ["2","+","3","*","4"]
        /// gives (2+3)*4 = 20. Integer division truncates, so 7/2 is 3. A zero divisor or empty
        /// text returns false. The list must alternate number and operator, start and end with a
        /// number, and hold integer strings, which is the form getEquation produces. Non-numeric
        /// text makes int.Parse throw.
        /// </summary>
        public bool checkAnswer(string text, List<string> equation)
        {
            int num1 = 0,num2=0;
            for (int i = 0; i < equation.Count; i++)
            {
                if (i % 2 == 0)
                {
                    // num2 is used only to seed num1 from the first number; later numbers are read
                    // by the operator branch through equation[i + 1].
                    num2 = int.Parse(equation[i]);
                    if (i == 0)
                    {
                        num1 = num2;
                    }
                }
                else
                {
                    if (equation[i].Equals("+"))
                    {
                        num1 = num1 + int.Parse(equation[i + 1]);
                    }
                    if (equation[i].Equals("-"))
                    {
                        num1 = num1 - int.Parse(equation[i + 1]);
                    }
                    if (equation[i].Equals("*"))
                    {
                        num1 = num1 * int.Parse(equation[i + 1]);
                    }
                    if (equation[i].Equals("/"))
                    {
                        if (int.Parse(equation[i + 1]) == 0)
                        {
                            return false;
                        }
                        num1 = num1 / int.Parse(equation[i + 1]);
                    }
                }
            }
            for (int i = 0; i < uinterface.list.Length; i++)
            {
            }

            if (text.Length > 0 && num1 == int.Parse(text))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Waits five seconds, then sends the bot's detective answer.
        /// </summary>
        System.Collections.IEnumerator RunBot()
        {
            yield return new WaitForSeconds(5);
            EndBot();
        }
        /// <summary>
        /// Takes the equation from the last list entry whose type is server, then runs RunBot on
        /// GameUI.manager, which must be set.
        /// </summary>
        public void StartBot()
        {
            if (uinterface != null && uinterface.list != null)
            {
                for (int i = 0; i < uinterface.list.Length; i++)
                {
                    if (uinterface.list[i].type == GUIUnityInterface.server_type.server)
                    {
                        sumstring = uinterface.list[i].equation;
                    }
                }
                List<string> listequ = getArrayEquation(this.sumstring);
                GameUI.manager.StartCoroutine(RunBot());
            }
        }
        /// <summary>
        /// Parses a LitJson array of strings such as ["3","+","4"] into a list; a null parse result
        /// gives an empty list.
        /// </summary>
        public List<string> getArrayEquation(string list)
        {
            List<string> res = new List<string>();
            string[] array = JsonMapper.ToObject<string[]>(list);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    res.Add(array[i]);
                }
            }
            return res;
        }
        /// <summary>
        /// Keeps an odd number of tokens so the equation ends with a number. ["3","+","4","*"]
        /// becomes ["3","+","4"] and is serialized to JSON; null or empty input returns an empty
        /// string.
        /// </summary>
        public string getEquation(List<string> sum)
        {
            string res = string.Empty;
            List<string> result = new List<string>();

            int count = 0;
            if (sum != null && sum.Count > 0)
            {
                if (sum.Count % 2 != 0)
                {
                    count = sum.Count;
                }
                else
                {
                    count = sum.Count - 1;
                }
            }

            for (int i = 0; i < count; i++)
            {
                result.Add(sum[i]);
            }
            if (sum != null && result.Count > 0)
            {
                res = JsonMapper.ToJson(result);
            }
            return res;
        }
        

        public void onGUI()
        {
            masterUI();
        }
        public void End(int id)
        {

        }

        public void timeoutDialog(int status)
        {
            timeoutDialog_flag = status;
        }

        /// <summary>
        /// Called for timer ids and directly by the GO branch. For the equation timer on the
        /// master's turn, test_flag 0 means the time ran out before GO, so the timeout label is
        /// shown; the equation built so far is sent in both cases. Both paths set test_flag back to
        /// 0. Other players get the timeout label hidden.
        /// </summary>
        public void Cancel(int id)
        {
            if (id == (int)GUIUnityInterface.timer.equation_display_timer)
            {
                this.TimerStop(id);
                if (uinterface.local.turn)
                {
                    if (test_flag == 0)
                    {
                        timeoutDialog(0);
                        string res = getEquation(sum);
                        if (res.Length > 0)
                        {
                            this.test_flag = 0;
                            uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.UNITY_SEND_EQUATION, res);
                        }
                        else
                        {
                            this.test_flag = 0;
                            // An empty equation is sent as an empty string under a different
                            // message code.
                            uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.UNITY_SEND_STRING_TO_SERVICE, res);
                        }

                    }
                    else if (test_flag == 1)
                    {
                        string res = getEquation(sum);
                        if (res.Length > 0)
                        {
                            this.test_flag = 0;
                            uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.UNITY_SEND_EQUATION, res);

                        }
                        else
                        {
                            this.test_flag = 0;
                            uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.UNITY_SEND_STRING_TO_SERVICE, res);
                        }

                    }
                }
                else
                {
                    timeoutDialog(1);
                }
            }
            else if (id == (int)GUIUnityInterface.timer.detective_display_timer)
            {
                // The detective timer only stops itself; players not on turn get the timeout label
                // hidden.
                Debug.LogError("XX stopping timer " + id);
                TimerStop(id);
                if (!uinterface.local.turn)
                {
                    timeoutDialog(1);
                }
            }
            
        }
        /// <summary>
        /// Formats the counter as minutes:seconds without zero padding, so 75 gives "1:15" and 65
        /// gives "1:5". It returns false for every id.
        /// </summary>
        public bool runTask(int id, int TimeCounter)
        {
            if (id == (int)GUIUnityInterface.timer.equation_display_timer || id == (int)GUIUnityInterface.timer.detective_display_timer)
            {
                int Seconds = TimeCounter % 60;
                int Minutes = TimeCounter / 60;
                string timertext = "" + Minutes + ":" + Seconds;
                txttimer = timertext;
            }
            return false;
        }
        public void start()
        {

        }
        /// <summary>
        /// Any running equation timer is stopped before a new one is made. On the master's turn
        /// test_flag chooses master_timeout (1) or detective_timeout (0); because onClick sets 0
        /// before starting, that path uses detective_timeout. Players not on turn always use
        /// detective_timeout.
        /// </summary>
        public void TimerStart(int id)
        {

            if (id == (int)GUIUnityInterface.timer.equation_display_timer)
            {
                if (clock_timer != null)
                {
                    clock_timer.stop();
                }
                if (uinterface.local.turn)
                {
                    if (test_flag == 1)
                    {
                        clock_timer = new Timerx(1000, params1.master_timeout, 2000, this, id, GameUI.manager);
                        clock_timer.start();
                    }
                    else if (test_flag == 0)
                    {
                        clock_timer = new Timerx(1000, params1.detective_timeout, 2000, this, id, GameUI.manager);
                        clock_timer.start();
                    }
                }
                else
                {
                    clock_timer = new Timerx(1000, params1.detective_timeout, 2000, this, id, GameUI.manager);
                    clock_timer.start();
                }
            }
            else if (id == (int)GUIUnityInterface.timer.detective_display_timer)
            {
                Debug.LogError("starting detective timer");
                test_timer = new Timerx(1000, params1.detective_timeout, 2000, this, id, GameUI.manager);
                test_timer.start();
            }
        }
        /// <summary>
        /// Resets the display to "0:0" and stops the timer matching the id, if one exists.
        /// </summary>
        public void TimerStop(int id)
        {
            if (id == (int)GUIUnityInterface.timer.equation_display_timer)
            {
                int Seconds = 0;
                int Minutes = Seconds / 60;
                string timertext = "" + Minutes + ":" + Seconds;
                this.txttimer = timertext;
                if (this.clock_timer != null)
                {
                    clock_timer.stop();
                }
            }
            else if (id == (int)GUIUnityInterface.timer.detective_display_timer)
            {
                Debug.LogError("Stopping the timer " + id+":"+ (this.clock_timer!=null));
                int Seconds = 0;
                int Minutes = Seconds / 60;
                string timertext = "" + Minutes + ":" + Seconds;
                this.txttimer = timertext;
                if (this.test_timer != null)
                {
                    Debug.LogError("calling stop the timer " + id);
                    test_timer.stop();
                }
            }
            
        }
        /// <summary>
        /// Takes the equation from the last list entry whose turn is false and starts the detective
        /// timer. It then shows the master a read-only equation, or shows a detective the answer
        /// pad with the equation hidden.
        /// </summary>
        public void DetectiveStart_Testing()
        {
            Log.e("ZZ", "DetectiveStart:" + uinterface.state.state + ":" + GUIUnityInterface.master);
            for (int i = 0; i < uinterface.list.Length; i++)
            {
                if (uinterface.list[i].turn == false)
                {
                    this.sumstring = uinterface.list[i].equation;
                }
            }
            TimerStart((int)GUIUnityInterface.timer.detective_display_timer);
            if (uinterface.state.state == GUIUnityInterface.master)
            {
                masterButtonsDisplay(false);
                detectiveAnswering(false);
                footerDisplay(true);
                masterMindEntering(false);
                masterEquationDisplay(true);

            }
            else if (uinterface.state.state == GUIUnityInterface.detective)
            {
                masterButtonsDisplay(false);
                detectiveAnswering(true);
                footerDisplay(true);
                masterMindEntering(false);
                masterEquationDisplay(false);
            }
        }
        /// <summary>
        /// Hides master input, the answer pad and the hint footer, and shows the waiting and
        /// master-entering labels.
        /// </summary>
        public void MasterEnd()
        {

            masterButtonsDisplay(false);
            detectiveAnswering(false);
            footerDisplay(false);
            masterMindEntering(true);
        }

        /// <summary>
        /// Draws the timer, then one column per player: "M" for an entry whose turn is true,
        /// otherwise "D" plus the answer code 0, 1 or -1. uinterface.list is indexed with the same
        /// i as getPlayerData, so both must line up and list must be at least as long.
        /// </summary>
        public void updateStatus()
        {
            GUILayout.BeginHorizontal("timer");
                GUILayout.Label("timer is " + txttimer);
            GUILayout.EndHorizontal();
            GUIUnityInterface.PlayerData[] j = uinterface.getPlayerData();
            if (j != null && j.Length > 0)
            {
                GUILayout.BeginHorizontal("status");
                for (int i = 0; i < j.Length; i++)
                {
                    string action = truncateText(j[i].playername);
                    GUILayout.BeginVertical("xx"+i);
                        if (uinterface.list[i].turn)
                        {
                            GUILayout.Label("M");
                        }
                        else
                        {
                            GUILayout.Label("D");
                            if (j[i].answer == 0)
                            {
                                GUILayout.Label("0");
                            }
                            if (j[i].answer == 1)
                            {
                                GUILayout.Label("1");
                            }
                            if (j[i].answer == -1)
                            {
                                GUILayout.Label("-1");
                            }
                        }
                        GUILayout.Label("" + action);
                    GUILayout.EndVertical();
                   
                }
                GUILayout.EndHorizontal();
                // The check covers only the local puzzle, but the loop reads puz.pieces and
                // puz.status from every list entry, joining them into two strings with ":  "
                // before each item.
                if (uinterface.local != null && uinterface.local.puz != null && uinterface.local.puz.pieces != null)
                {
                    GUILayout.Label("Puzzle name is " + uinterface.local.puz.puzzleName);
                    string pieces = string.Empty;
                    string puzstatus = string.Empty ;
                    for (int i = 0; i < uinterface.list.Length; i++)
                    {
                        for (int k = 0; k < uinterface.list[i].puz.pieces.Count; k++)
                        {
                            pieces = pieces + ":  " + uinterface.list[i].puz.pieces[k];
                        }
                        for (int k = 0; k < uinterface.list[i].puz.status.Count; k++)
                        {
                            puzstatus = puzstatus + ":  " + uinterface.list[i].puz.status[k];
                        }
                        GUILayout.Space(16);
                        GUILayout.Space(16);
                    }
                    GUILayout.Label("Puzzle status is " + puzstatus);
                    GUILayout.Label("Puzzle piece is " + pieces);
                }
            }
        }
        /// <summary>
        /// The constructor overrides some initializers. The resulting values are master_timeout
        /// 2000, detective_timeout 50000, choicesize 3, maxChoicesize 21 and maxHintSize 3.
        /// </summary>
        public class GameParams
        {
            public int maxHintSize = 0;
            public int choicesize = 3;
            public int master_timeout = 20000;
            public int detective_timeout = 50000;
            public int maxChoicesize = 21;
            public GameParams()
            {
                master_timeout = 2000;
                detective_timeout = 50000;
                choicesize = 3;
                maxChoicesize = 21;
                maxHintSize = 3;
            }

        }
    }
    /// <summary>
    /// Sets the main menu and registers the screens on uinterface; manager must already be
    /// assigned. The ScreenCreateGame constructor already set uinterface.creategame, and it is
    /// assigned the same object here.
    /// </summary>
    public void Start()
    {
        GameState = state.mainmenu;
        uinterface = GUIUnityInterface.getInstance();
        joingame = ScreenJoinGame.getInstance();
        uinterface.joingame = joingame;
        createGame = new ScreenCreateGame();
        startgame = new StartGame();
        uinterface.screen = startgame;
        uinterface.creategame = createGame;
        uinterface.manager = manager;
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// Only guievent.start is handled, and it needs manager.game; any other code does nothing.
    /// </summary>
    public void guiEventService(int code)
    {
        switch (code)
        {
            case ((int)guievent.start):
                {
                    manager.game.startGame();
                    break;
                }
        }
    }
    /// <summary>
    /// Defers TurnChange to the end of the frame. sflag limits it to one run even though OnGUI
    /// starts this coroutine on every pass.
    /// </summary>
    IEnumerator tchange()
    {
        yield return new WaitForEndOfFrame();
        if(sflag==false)
        {
            startgame.TurnChange();
            sflag = true;
        }
    }


    // All menu rendering 
    public void OnGUI()
    {
        // Draws one screen per pass based on GameState; button presses here change GameState or
        // state.state, which takes effect on the next pass.
        string TAG = "onGUI";
        switch (GameState)
        {
            case state.mainmenu:
                if (GUILayout.Button("Join Game"))
                {
                    GameState = state.joinmenu;
                }
                if (GUILayout.Button("Create Game"))
                {
                    // Moving to the host menu also asks for the nickname through a message to the
                    // native side.
                    GameState = state.hostmenu;
                    Log.e(TAG, "Sending message to unity ");
                    uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.UNITY_SEND_NICKNAME, string.Empty);
                    Debug.Log("Sending unity MessagE");
                }
                if (GUILayout.Button("Quit"))
                {
                    Application.Quit();
                }
                break;
            case state.joinmenu:
                GUILayout.Label("JOIN Menu: ");

                if (GUILayout.Button("Disconnect Game"))
                {
                    Debug.Log("calling disconnecting player");
                    manager.DisconnectPlayer("" + manager.game.local.id);

                }
                if (GUILayout.Button("Join Game"))
                {
                    // The state is set to wait_turn before the server address is sent, so the join
                    // status labels below start drawing right away.
                    uinterface.state.state = GUIUnityInterface.wait_turn;
                    Debug.LogError("DDDDDDD" + manager.ServerAddress);
                    uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.UNITY_SEND_IP, manager.ServerAddress);
                }
                if (uinterface.state.state == GUIUnityInterface.wait_turn)
                {
                    GUILayout.Space(16);
                    joingame.onGUI();
                }
                break;
            case state.hostmenu:
                GUILayout.Label("Create Game Menu: ");
                if (GUILayout.Button("Send Join List"))
                {
                    // Builds a JSON array of player names by hand, adding a comma before every
                    // name after the first; two players "a" and "b" give ["a","b"].
                    string str = "[";
                    for (int i = 0; i < uinterface.list.Length; i++)
                    {
                        Log.e("UU", "user " + uinterface.list[i].playername);

                        if (i != 0)
                        {
                            str = str + ",\"" + uinterface.list[i].playername + "\"";
                        }
                        else
                        {
                            str = str + "\"" + uinterface.list[i].playername + "\"";
                        }
                    }
                    str = str + "]";

                    uinterface.sendUnityMessage((int)GUIUnityInterface.unity_messages.UNITY_SEND_JOIN_LIST, str);
                    uinterface.state.state = GUIUnityInterface.wait_turn;
                }
                GUILayout.Space(16);
                for (int i = 0; i < uinterface.list.Length; i++)
                {
                    GUILayout.Label("Player  " + uinterface.list[i].playername + ":" + uinterface.list[i].type);
                }
                break;
            // While still waiting, this shows the join labels. After that, tchange is started on
            // each pass but TurnChange runs once, and master and detective draw the same StartGame
            // screen, whose flags set its content.
            case state.startgame:
                if (uinterface.state.state == GUIUnityInterface.wait_turn)
                {
                    GUILayout.Space(16);
                    joingame.onGUI();
                }
                else
                {
                    manager.StartCoroutine(tchange());
                    if (uinterface.state.state == GUIUnityInterface.master)
                    {
                        this.startgame.onGUI();
                    }
                    if (uinterface.state.state == GUIUnityInterface.detective)
                    {
                        this.startgame.onGUI();
                    }
                }
                break;
        }
    }
}
