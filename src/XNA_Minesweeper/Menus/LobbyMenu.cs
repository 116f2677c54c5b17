/*
 * Runs the multiplayer lobby screen that sits between the mode menus and a match. It gathers local
 * players and, through the shared Networking instance, online players, then rebuilds the player
 * list and the text grid shown to them. Initialize subscribes to sign-in and network events, and
 * every handler funnels into UpdateGamers, which rebuilds m_players and toggles the menu rows.
 * Update polls the controllers each frame to leave, start, join, invite or matchmake. Leaving or
 * starting writes a new GameState and returns false; otherwise it returns true. Render draws the
 * grid, the HUD and timed overlays.
 */
namespace XNA_Minesweeper.Menus
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.Content;

    /// <summary>
    /// Lobby menu used for the team, gems, survivor and zones modes; the chosen mode is kept in
    /// gameState and mapped to a game state by NextState when play begins.
    /// </summary>
    public class LobbyMenu : MenuBase
    {
        private MenuRenderer menuRenderer;
        /// <summary>
        /// Text grid of 12 rows by 28 columns, indexed [row, column], handed to the renderer after
        /// each change: row 1 holds the title, 3 invite or the trial notice, 4 find online, 5 back,
        /// 6 join, 8 start or the need-more-players notice, and 11 the waiting or searching prompt.
        /// </summary>
        private int[,] lobbyFrame;                                              

        private Game1 game;
        private Networking networking;
        private bool inOnlineGame;          // True if there's a network session running
        private bool remoteGameStarted;     // True if we've been told it's time to start the game
                                            // by the remote server

        const string strWaitingForPlayers = "WAITING FOR PLAYERS";
        const string strWaitingForPlayers1 = "WAITING FOR PLAYERS.";
        const string strWaitingForPlayers2 = "WAITING FOR PLAYERS..";
        const string strWaitingForPlayers3 = "WAITING FOR PLAYERS...";
        const string strSearchingForGame = "SEARCHING FOR GAME";
        const string strSearchingForGame1 = "SEARCHING FOR GAME.";
        const string strSearchingForGame2 = "SEARCHING FOR GAME..";
        const string strSearchingForGame3 = "SEARCHING FOR GAME...";
        const string strSpaces = "                ";
        const string strTeamLobby = "-TEAM LOBBY-";
        const string strGemLobby = "-GEMS LOBBY-";
        const string strSurvivorLobby = "-SURVIVOR LOBBY-";
        const string strZonesLobby = "-ZONES LOBBY-";
        const string strNeedMorePlayers = "YOU NEED 2 OR MORE PLAYERS";
        const string strBack = "BACK";
        const string strJoinGame = "JOIN GAME";
        const string strInviteFriend = "INVITE FRIEND";
        const string strFindOnline = "FIND ONLINE GAME";
        const string strStartGame = "START GAME";
        const string strPlayersReady = "PLAYERS READY";
        const string strMultiplayerLocked = "*ONLINE UNAVAILABLE IN TRIAL";

        GameState gameState;

        bool showingStartOptions;
        bool showWaitingText;
        bool showSearchingText;
        /// <summary>
        /// Current frame of the animated prompts; numWaitingDots and numSearchingDots pick which of
        /// the four dot variants is shown, and the timers accumulate seconds toward the next step.
        /// </summary>
        string waitingText = strWaitingForPlayers;
        string searchingText = strSearchingForGame;
        float waitingTimer;
        float searchingTimer;
        int numWaitingDots;
        int numSearchingDots;
        /// <summary>
        /// Controller that opened the lobby; pressing back on it leaves the whole lobby rather than
        /// just removing that player.
        /// </summary>
        PlayerIndex triggeringPlayer;
        /// <summary>
        /// Set only just before a sign-in dialog is shown, so SignedInGamer_SignedIn accepts a
        /// single sign-in that this menu asked for and ignores others.
        /// </summary>
        bool waitingForSignin;
        
        /// <summary>
        /// Local gamers who have joined this lobby; offline, their order here gives each one's
        /// PlayerNum.
        /// </summary>
        List<SignedInGamer> signedInGamersPlaying = new List<SignedInGamer>();
        /// <summary>
        /// Mirrors the last value passed to SetInviteOptions and gates the Y (invite) button in
        /// Update.
        /// </summary>
        bool canInvite = true;

        /// <summary>
        /// Trial status captured when the menu is built, so Update can notice the trial ending
        /// while the lobby is open and refresh the options once.
        /// </summary>
        bool isTrialAtStart = Guide.IsTrialMode;
        Texture2D texGameFull;
        /// <summary>
        /// Seconds left to draw the game-full overlay; set to 5 when an invited game is full and
        /// counted down in Update.
        /// </summary>
        float gameFullTimeout;

	    public LobbyMenu(GraphicsDeviceManager gdm, Game1 game, MenuRenderer mr, GameState gameState, int triggeredBy)
            : base(gdm)
        {
            // The grid must exist before Initialize, because Initialize writes the title and
            // prompts into it.
            this.game = game;
            this.lobbyFrame = new int[12, 28];
            this.texGameFull = game.Content.Load<Texture2D>("Textures/Menu/gameFull");
            InitializeForHUD(game);
	        Initialize(mr, gameState, triggeredBy, false);
        }

        /// <summary>
        /// Removes every handler that Initialize adds. Initialize calls this before subscribing, so
        /// calling Initialize again (for example on reset) does not register the same handlers
        /// twice.
        /// </summary>
        public void UnhookEvents()
        {
            SignedInGamer.SignedIn -= new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut -= new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            networking.InvitedGameFull -= new EventHandler<InviteAcceptedEventArgs>(networking_InvitedGameFull);
            networking.GameFound -= new EventHandler(networking_GameFound);
            networking.PlayerLeft -= new EventHandler<GamerLeftEventArgs>(networking_PlayerLeft);
            networking.PlayerJoined -= new EventHandler<GamerJoinedEventArgs>(networking_PlayerJoined);
            networking.GameStarted -= new EventHandler<GameStartedEventArgs>(networking_GameStarted);
            networking.NetworkSessionEnded -= new EventHandler<NetworkSessionEndedEventArgs>(networking_NetworkSessionEnded);
            networking.SeedReceived -= new EventHandler(networking_SeedReceived);
        }

        /// <summary>
        /// Reverts to offline: clearing inOnlineGame stops the per-frame networking.Update call,
        /// and UpdateGamers rebuilds the list from the local gamers. Both animated prompts are then
        /// turned off, which clears row 11.
        /// </summary>
        void networking_NetworkSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            inOnlineGame = false;
            UpdateGamers();

            showWaitingText = false;
            SetWaitingText();

            showSearchingText = false;
            SetSearchingText(showSearchingText);
        }

        /// <summary>
        /// Resets the lobby for a mode. It clears the prompt animations, re-subscribes to events
        /// and writes the title. If a session is already running, it sets readiness and resets each
        /// player's info. When fromReset is false, it also restarts the local roster with only the
        /// gamer at the triggering controller.
        /// </summary>
        public void Initialize(MenuRenderer mr, GameState gameState, int triggeredBy, bool fromReset)
        {
            this.gameState = gameState;
            menuRenderer = mr;

            menuRenderer.DrawArrow = false;
            // Renderer tile selected when the lobby opens.
            menuRenderer.SelectedTile = 2;

            waitingText = strWaitingForPlayers;
            waitingTimer = 0;
            numWaitingDots = 0;
            
            searchingText = strSearchingForGame;
            searchingTimer = 0;
            showSearchingText = false;
            numSearchingDots = 0;

            remoteGameStarted = false;
            canInvite = true;

            showWaitingText = false;
            // With showWaitingText false this only clears row 11 and pushes the frame.
            SetWaitingText();

            networking = Networking.Instance;
            UnhookEvents();

            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            networking.InvitedGameFull += new EventHandler<InviteAcceptedEventArgs>(networking_InvitedGameFull);
            networking.GameFound += new EventHandler(networking_GameFound);
            networking.PlayerLeft += new EventHandler<GamerLeftEventArgs>(networking_PlayerLeft);
            networking.PlayerJoined += new EventHandler<GamerJoinedEventArgs>(networking_PlayerJoined);
            networking.GameStarted += new EventHandler<GameStartedEventArgs>(networking_GameStarted);
            networking.NetworkSessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(networking_NetworkSessionEnded);
            networking.SeedReceived += new EventHandler(networking_SeedReceived);

            switch (this.gameState)
            {
                case GameState.CoOpMenu:
                    // Each title is written over a blank run of 16 spaces at column 6, which
                    // covers columns 6 to 21 and wipes a longer earlier title. For example, "-TEAM
                    // LOBBY-" is 12 characters at column 8, so it covers 8 to 19.
                    MenuRenderer.WriteTextToDisplay(lobbyFrame, 6, 1, strSpaces);
                    MenuRenderer.WriteTextToDisplay(lobbyFrame, 8, 1, strTeamLobby);
                    break;
                case GameState.GemMenu:
                    MenuRenderer.WriteTextToDisplay(lobbyFrame, 6, 1, strSpaces);
                    MenuRenderer.WriteTextToDisplay(lobbyFrame, 8, 1, strGemLobby);
                    break;
                case GameState.SurvivorMenu:
                    MenuRenderer.WriteTextToDisplay(lobbyFrame, 6, 1, strSpaces);
                    MenuRenderer.WriteTextToDisplay(lobbyFrame, 6, 1, strSurvivorLobby);
                    break;
                case GameState.ZonesMenu:
                    MenuRenderer.WriteTextToDisplay(lobbyFrame, 6, 1, strSpaces);
                    MenuRenderer.WriteTextToDisplay(lobbyFrame, 7, 1, strZonesLobby);
                    break;
            }
            
            // Already in a session when the lobby opens: a client asks the host for the seed and
            // becomes ready only when networking_SeedReceived fires, while the host's local gamers
            // are ready at once.
            if (networking.InGame != Networking.GameStatus.NotConnected)
            {
                if (!networking.IsHost)
                {
                    networking.RequestSeed();
                }
                else
                {
                    foreach (LocalNetworkGamer gamer in networking.LocalGamers)
                    {
                        gamer.IsReady = true;
                    }
                }

                foreach (NetworkGamer gamer in networking.AllGamers)
                {
                    // Creates or fetches each gamer's cached PlayerInfo and resets it before the
                    // list is rebuilt.
                    PlayerInfo playerInfo = UpdateGamer(gamer);
                    playerInfo.Reset();
                }
            }

            SetBackOptions(true);

            if (!fromReset)
            {
                triggeringPlayer = (PlayerIndex)triggeredBy;
                signedInGamersPlaying.Clear();

                // Only the gamer signed in on the triggering controller starts in the lobby; the
                // loop stops at the first match.
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == triggeringPlayer)
                    {
                        if (!signedInGamersPlaying.Contains(gamer))
                            signedInGamersPlaying.Add(gamer);
                        break;
                    }
                }

                SetNeedMorePlayers(true);
            }

            UpdateGamers();
        }

        void networking_InvitedGameFull(object sender, InviteAcceptedEventArgs e)
        {
            // Five seconds of the game-full overlay drawn by Render.
            gameFullTimeout = 5;
        }

        // Show or hide the “You need 2 or more players” prompt.
        void SetNeedMorePlayers(bool set)
        {
            // The notice starts at column 1 of row 8, the same row the start prompt uses, so
            // SetStartOptions(true) clears it first.
            if(set)
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 1, 8, strNeedMorePlayers);
            else
                for (int x = 0; x < 28; x++) lobbyFrame[8, x] = 0;

            menuRenderer.LoadNextFrame(lobbyFrame);
        }

        // Incrementally display the “waiting for players” prompt, filling in three more
        // dots one at a time.
        void SetWaitingText()
        {
            // Row 11 is shared with the searching prompt, so each call erases whatever either
            // prompt wrote last.
            for (int x = 0; x < 28; x++) lobbyFrame[11, x] = 0;

            if (showWaitingText)
            {
                // Dots step 1, 2, 3 and then wrap to 0. For example, if numWaitingDots is 3, this
                // call makes it 4, the check resets it to 0, and the text shows no dots.
                numWaitingDots++;
                if (numWaitingDots > 3)
                {
                    numWaitingDots = 0;
                }

                switch (numWaitingDots)
                {
                    case 0:
                        waitingText = strWaitingForPlayers;
                        break;
                    case 1:
                        waitingText = strWaitingForPlayers1;
                        break;
                    case 2:
                        waitingText = strWaitingForPlayers2;
                        break;
                    case 3:
                        waitingText = strWaitingForPlayers3;
                        break;
                }

                MenuRenderer.WriteTextToDisplay(lobbyFrame, 3, 11, waitingText);
            }

            menuRenderer.LoadNextFrame(lobbyFrame);
        }

        // Incrementally display the “seaching for game” prompt, filling in three more
        // dots one at a time.
        void SetSearchingText(bool set)
        {
            // Same row and cycle as SetWaitingText, driven by numSearchingDots; passing false only
            // clears row 11.
            for (int x = 0; x < 28; x++) lobbyFrame[11, x] = 0;

            if (set)
            {
                numSearchingDots++;
                if (numSearchingDots > 3) numSearchingDots = 0;
                switch (numSearchingDots)
                {
                    case 0:
                        searchingText = strSearchingForGame;
                        break;
                    case 1:
                        searchingText = strSearchingForGame1;
                        break;
                    case 2:
                        searchingText = strSearchingForGame2;
                        break;
                    case 3:
                        searchingText = strSearchingForGame3;
                        break;
                }
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 3, 11, searchingText);
            }

            menuRenderer.LoadNextFrame(lobbyFrame);
        }

        // Show or hide the “Back” prompt
        void SetBackOptions(bool set)
        {
            if (set)
            {
                // Each option row gets a marker value in column 2 and its label from column 4;
                // hiding a row zeroes all 28 columns.
                lobbyFrame[5, 2] = -2;
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 4, 5, strBack);
            }
            else
                for (int x = 0; x < 28; x++) lobbyFrame[5, x] = 0;

            menuRenderer.LoadNextFrame(lobbyFrame);
        }

        // Show or hide the “Join Game” prompt
        void SetSignInOptions(bool set)
        {
            if (set)
            {
                lobbyFrame[6, 2] = -1;
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 4, 6, strJoinGame);
            }
            else
                for (int x = 0; x < 28; x++) lobbyFrame[6, x] = 0;

            menuRenderer.LoadNextFrame(lobbyFrame);
        }

        // Show or hide the “Invite Friend” prompt
        void SetInviteOptions(bool set)
        {
            // canInvite records the request even in trial mode, where the row shows the
            // unavailable notice instead of the invite prompt.
            canInvite = set;

            if (set && !Guide.IsTrialMode)
            {
                for (int x = 0; x < 28; x++) lobbyFrame[3, x] = 0;
                lobbyFrame[3, 2] = -4;
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 4, 3, strInviteFriend);
            }
            else if (Guide.IsTrialMode)
            {
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 0, 3, strMultiplayerLocked);
            }
            else
            {
                for (int x = 0; x < 28; x++) lobbyFrame[3, x] = 0;
            }

            menuRenderer.LoadNextFrame(lobbyFrame);
        }

        // Show or hide the “Find Online Game” prompt
        void SetOnlineOptions(bool set)
        {
            // In trial mode the find-online row is always cleared, whatever set says.
            if (set && !Guide.IsTrialMode)
            {
                lobbyFrame[4, 2] = -3;
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 4, 4, strFindOnline);
            }
            else
                for (int x = 0; x < 28; x++) lobbyFrame[4, x] = 0;

            menuRenderer.LoadNextFrame(lobbyFrame);
        }

        // Show or hide the “Start Game” prompt
        void SetStartOptions(bool set)
        {
            if (set)
            {
                // Row 8 is shared with the need-more-players notice, which is cleared before the
                // start prompt is written.
                SetNeedMorePlayers(false);
                lobbyFrame[8, 2] = -5;
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 4, 8, strStartGame);
                // showingStartOptions tracks whether row 8 currently offers start; UpdateGamers
                // compares it with the player count to switch between start and the notice.
                showingStartOptions = true;
            }
            else
            {
                for (int x = 0; x < 28; x++) lobbyFrame[8, x] = 0;
                showingStartOptions = false;
            }

            menuRenderer.LoadNextFrame(lobbyFrame);
        }

        /// <summary>
        /// Menu state to play state for the chosen mode, used when the lobby starts a match; any
        /// other state is returned unchanged.
        /// </summary>
        private GameState NextState
        {
            get
            {
                switch (gameState)
                {
                    case GameState.CoOpMenu:
                        return GameState.CoOp;
                    case GameState.GemMenu:
                        return GameState.Gem;
                    case GameState.SurvivorMenu:
                        return GameState.Survivor;
                    case GameState.ZonesMenu:
                        return GameState.Zones;
                    default:
                        return gameState;
                }
            }
        }

        /// <summary>
        /// Returns the PlayerInfo cached in gamer.Tag, building it on first use, so later calls
        /// reuse it and only PlayerNum and IsAlive are reassigned by UpdateGamers.
        /// </summary>
        private PlayerInfo UpdateGamer(Gamer gamer)
        {
            PlayerInfo info = gamer.Tag as PlayerInfo;
            if (info == null)
            {
                info = new PlayerInfo();
                gamer.Tag = info;
                info.Gamertag = gamer.Gamertag;
                try
                {
                    // If reading the profile throws, the default gamer picture is loaded instead,
                    // so every info has a picture.
                    GamerProfile profile = gamer.GetProfile();
                    info.GamerPicture = profile.GamerPicture;
                }
                catch (Exception)
                {
                    info.GamerPicture = game.Content.Load<Texture2D>("Textures/DefaultGamerPicture");
                }
                // LocalNetworkGamer derives from NetworkGamer, so it must be tested first;
                // otherwise local session gamers would fall into the last branch and get no
                // controller index.
                if (gamer is LocalNetworkGamer)
                {
                    info.NetworkGamer = (NetworkGamer)gamer;
                    info.NetworkPlayer = false;
                    info.ControllerIndex = ((LocalNetworkGamer)gamer).SignedInGamer.PlayerIndex;
                }
                else if (gamer is SignedInGamer)
                {
                    info.NetworkGamer = null;
                    info.NetworkPlayer = false;
                    info.ControllerIndex = ((SignedInGamer)gamer).PlayerIndex;
                }
                else if (gamer is NetworkGamer)
                {
                    info.NetworkGamer = (NetworkGamer)gamer;
                    // Remote network gamers have no controller index; NetworkPlayer is true only
                    // when the gamer is not local.
                    info.NetworkPlayer = !((NetworkGamer)gamer).IsLocal;
                }
            }
            return info;
        }

        // Populates the list of player info, looking at both the selected
        // local gamers (from the gamers from the network session if we’re
        // in an online session
        private void UpdateGamers()
        {
            // Rebuilds m_players under the same lock that Render takes around DrawHUD. The first
            // block chooses the invite and find-online rows from the session status. The second
            // fills the list from local gamers offline or from all session gamers online. The rest
            // sets the waiting prompt, start prompt and join row from the count.
            int playerNum = 0;

            lock (m_players)
            {
                m_players.Clear();

                if (networking.InGame == Networking.GameStatus.NotConnected)
                {
                    SetOnlineOptions(true);
                    SetInviteOptions(true);
                }
                else if (networking.InGame == Networking.GameStatus.Private)
                {
                    // Private games have Invite Friends and can be started by the host
                    SetInviteOptions(true);
                    // In a private session only the host keeps the find-online option.
                    if (networking.IsHost)
                    {
                        SetOnlineOptions(true);
                    }
                    else
                    {
                        SetOnlineOptions(false);
                    }
                }
                else
                {
                    // Public games are started automatically once enough players are ready
                    // so don't allow starting them manually
                    SetInviteOptions(false);
                    SetOnlineOptions(false);
                }

                // Offline the list holds only signedInGamersPlaying, numbered 0 upward in list
                // order, and no waiting prompt is shown.
                if (networking.InGame == Networking.GameStatus.NotConnected)
                {
                    SetOnlineOptions(true);

                    // Not in online session
                    foreach (SignedInGamer gamer in signedInGamersPlaying)
                    {
                        PlayerInfo info = UpdateGamer(gamer);
                        info.PlayerNum = playerNum;
                        info.IsAlive = true;
                        m_players.Add(info);
                        playerNum++;
                    }

                    showWaitingText = false;
                }
                else
                {    
                    // Online, the waiting prompt stays on until the session has 4 players.
                    if (networking.NumPlayers == 4)
                    {
                        showWaitingText = false;
                    }
                    else
                    {
                        showWaitingText = true;
                    }

                    // In an online session, display the network gamers
                    foreach (NetworkGamer gamer in networking.AllGamers)
                    {
                        PlayerInfo info = UpdateGamer(gamer);
                        info.PlayerNum = playerNum++;
                        info.IsAlive = true;
                        m_players.Add(info);
                    }

                    // Host always allowed to start if there are at least two players
                    if (networking.IsHost)
                    {
                        // Host only: 2 or more players turn on the start prompt, and dropping
                        // below 2 swaps it back to the notice.
                        if (!showingStartOptions && m_players.Count > 1)
                        {
                            SetStartOptions(true);
                        }
                        else if (showingStartOptions && m_players.Count < 2)
                        {
                            showingStartOptions = false;
                            SetNeedMorePlayers(true);
                        }
                    }
                }

                // Now that we have the number of players, determine if we
                // need to allow start game in offline mode or not
                if (!showingStartOptions && m_players.Count > 1)
                {
                    if (networking.InGame == Networking.GameStatus.NotConnected || networking.IsHost)
                    {
                        SetStartOptions(true);
                    }
                }
                else if (showingStartOptions && m_players.Count < 2)
                {
                    showingStartOptions = false;
                    SetNeedMorePlayers(true);
                }

                // 4 is the lobby's player limit; Update also refuses joins at 4.
                if (m_players.Count == 4)
                {
                    // Hide the “Join Game” prompt - there are 4 players already
                    SetSignInOptions(false);
                }
                else
                {
                    // Show the “Join Game” prompt
                    SetSignInOptions(true);
                }
            }
        }

        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Drops the signed-out gamer from the local roster, if present, and rebuilds.
            if (signedInGamersPlaying.Contains(e.Gamer))
            {
                signedInGamersPlaying.Remove(e.Gamer);
            }

            UpdateGamers();
        }

        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // Ignores sign-ins this menu did not prompt for and consumes the flag so only one
            // sign-in is handled per prompt.
            if(!waitingForSignin)
                return;
            waitingForSignin = false;

            if (!signedInGamersPlaying.Contains(e.Gamer))
            {
                signedInGamersPlaying.Add(e.Gamer);

                // If we are in an online session, add this gamer to it
                if (networking.InGame != Networking.GameStatus.NotConnected && e.Gamer.IsSignedInToLive)
                {
                    networking.AddLocalGamer(e.Gamer);
                }
            }

            UpdateGamers();
        }

	    /// <summary>
	    /// Per-frame input and state handling. The order of checks is trial unlock, back or quit,
	    /// base update, all-ready text, timers, start button, remote start, join (A), invite (Y)
	    /// and matchmaking (X). Leaving or starting returns false after writing the new GameState;
	    /// otherwise true.
	    /// </summary>
	    public override bool Update(GameTime gameTime)
        {
            CheckXToBuy();

            // Trial ended while the lobby was open: rebuild once so the invite and online rows
            // appear.
            if (isTrialAtStart && !Guide.IsTrialMode)
            {
                isTrialAtStart = false;
                UpdateGamers();
                menuRenderer.LoadNextFrame(lobbyFrame);
            }

            // Check if they pressed start or back (remove the player from the game)
            int quitTriggered = GetQuitTriggered();

            // No input is acted on while the Guide overlay is visible.
            if (quitTriggered >= 0 && !Guide.IsVisible)
            {
                if (quitTriggered == (int)triggeringPlayer)
                {
                    if (networking.InGame != Networking.GameStatus.NotConnected)
                    {
                        // If we are in an online session, end it
                        inOnlineGame = false;
                        // Quitting from the triggering controller leaves and resets the session
                        // before returning to the multiplayer menu.
                        networking.LeaveGame();
                        networking.Reset();
                    }

                    // Go back to the multiplayer menu
                    GameManager.GameStateData.GameState = GameState.MultiMenu;
                    return false;
                }
                else
                {
                    // Any other controller only removes its own gamer. The loop breaks right after
                    // Remove, because continuing a foreach over a list that just changed would
                    // throw.
                    foreach (SignedInGamer player in signedInGamersPlaying)
                    {
                        if ((int)player.PlayerIndex == quitTriggered)
                        {
                            if (signedInGamersPlaying.Contains(player))
                            {
                                signedInGamersPlaying.Remove(player);
                            }
                            UpdateGamers();
                            break;
                        }
                    }
                }
            }

            // Update base class
            base.Update(gameTime);

            // Host with 4 ready players online replaces the animated waiting text with a fixed
            // players-ready line.
            if (networking.InGame != Networking.GameStatus.NotConnected && m_players.Count == 4
                && networking.IsHost && networking.IsEveryoneReady && showWaitingText)
            {
                // Stop the waiting-for-players text since we know we have 4 players
                showWaitingText = false;
                MenuRenderer.ClearLine(lobbyFrame, 11);
                MenuRenderer.WriteTextToDisplay(lobbyFrame, 7, 11, strPlayersReady);
                menuRenderer.LoadNextFrame(lobbyFrame);
            }

            // Update elapsed time (in seconds)
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;

            // Elapsed seconds come from milliseconds / 1000. At about 16.7 ms per frame, roughly
            // 30 frames pass 0.5 s and advance one dot. Subtracting 0.5 rather than zeroing keeps
            // the remainder.
            if (showWaitingText)
            {
                waitingTimer += elapsed;
            }

            if (showSearchingText)
            {
                searchingTimer += elapsed;
            }

            if (waitingTimer > 0.5f)
            {
                waitingTimer -= 0.5f;
                SetWaitingText();
            }

            if (searchingTimer > 0.5f)
            {
                searchingTimer -= 0.5f;
                SetSearchingText(showSearchingText);
            }

            // Counts the game-full overlay down; Render stops drawing it once this is no longer
            // positive.
            if (gameFullTimeout > 0)
                gameFullTimeout -= elapsed;

            // Update menu
            menuRenderer.Update(elapsed);

            // Check if they pressed start (start game)
            int triggered = GetStartButtonTriggered();

            // Start game if a local gamer is running the session and they're signed into Live
            if (!Guide.IsVisible && triggered >= 0 && m_players.Count > 1)
            {
                // The start press only counts for a gamer in this lobby's roster, and only with at
                // least 2 players.
                SignedInGamer gamerAtController = GetGamerAtController((PlayerIndex)triggered);

                if (gamerAtController != null)
                {
                    if (networking.InGame != Networking.GameStatus.NotConnected)
                    {
                        // If we are in an online session, start it
                        if (networking.IsHost && gamerAtController.IsSignedInToLive && networking.IsEveryoneReady)
                        {
                            networking.StartGame();

                            // Hide the lobby
                            GameManager.GameStateData.GameState = NextState;
                            return false;
                        }
                    }
                    else
                    {
                        // Not in an online session, just start the game
                        GameManager.GameStateData.GameState = NextState;
                        return false;
                    }
                }
            }

            // Check if remote server has informed us it's time to start
            if (remoteGameStarted)
            {
                remoteGameStarted = false;

                // Hide the lobby
                GameManager.GameStateData.GameState = NextState;
                return false;
            }

            // Check if they pressed a key to join game (sign in gamer)
            triggered = GetButtonTriggered(Buttons.A);
            if (!Guide.IsVisible && triggered >= 0 && m_players.Count < 4)
            {
                // Indexing by controller gives null when nobody is signed in there, which opens a
                // four-pane, online-only sign-in dialog instead.
                SignedInGamer gamerAtController = Gamer.SignedInGamers[(PlayerIndex)triggered];

                if (gamerAtController != null)
                {
                    // There is already a gamer at this controller
                    if (!signedInGamersPlaying.Contains(gamerAtController))
                    {
                        signedInGamersPlaying.Add(gamerAtController);

                        // If we are in an online session, add this gamer to it
                        if (networking.InGame != Networking.GameStatus.NotConnected)
                        {
                            networking.AddLocalGamer(gamerAtController);
                        }

                        UpdateGamers();
                    }
                }
                else
                {
                    waitingForSignin = true;
                    Guide.ShowSignIn(4, true);
                }
            }

            // Check if they pressed a key to invite friend
            triggered = GetButtonTriggered(Buttons.Y);
            // Invite opens a private session with the current roster as host and then shows the
            // invite dialog for that controller.
            if (triggered >= 0 && canInvite && !Guide.IsVisible && !Guide.IsTrialMode)
            {
                SignedInGamer gamerAtController = GetGamerAtController((PlayerIndex)triggered);
                if (gamerAtController != null && m_players.Count < 4)
                {
                    if (Gamer.SignedInGamers.Count == 0)
                    {
                        Guide.ShowSignIn(4, true);
                    }
                    else
                    {
                        networking.StartServer(gameState, Networking.PublicStatus.Private, signedInGamersPlaying);
                        inOnlineGame = true;
                        Guide.ShowGameInvite((PlayerIndex)triggered, null);
                    }
                }
            }

            // Check if they pressed a key to find player online game (matchmaking)
            triggered = GetButtonTriggered(Buttons.X);
            if (triggered >= 0 && !Guide.IsVisible && !Guide.IsTrialMode)
            {
                SignedInGamer gamerAtController = GetGamerAtController((PlayerIndex)triggered);
                // Matchmaking needs a Live, non-guest gamer at the controller and no public
                // session already running.
                if (gamerAtController != null && gamerAtController.IsSignedInToLive && !gamerAtController.IsGuest &&
                    networking.InGame != Networking.GameStatus.Public)
                {
                    bool anyGuests = false;
                    // Any roster member not signed in to Live blocks matchmaking, and a sign-in
                    // dialog is shown instead.
                    foreach (SignedInGamer player in signedInGamersPlaying)
                    {
                        if (!player.IsSignedInToLive)
                        {
                            anyGuests = true;
                            break;
                        }
                    }

                    if (anyGuests)
                    {
                        // If there are guests in the game, we can't do matchmaking. Show sign in.
                        if (!Guide.IsVisible)
                        {
                            waitingForSignin = true;
                            Guide.ShowSignIn(4, true);
                        }
                    }
                    else
                    {
                        // Start the search
                        if (!networking.FindingGame)
                        {
                            showSearchingText = true;
                            SetSearchingText(showSearchingText);
                            if (networking.StartMatchmaking(gameState, signedInGamersPlaying))
                            {
                                networking_GameFound(null, EventArgs.Empty);
                                UpdateGamers();
                            }
                        }
                    }
                }
            }

            // Pumps the session only while this menu considers itself online.
            if (inOnlineGame)
            {
                networking.Update(false, null);
            }

		    return true;
	    }

        // Loop through the players to find the one signed in on the specified controller
        protected SignedInGamer GetGamerAtController(PlayerIndex playerIndex)
        {
            foreach (SignedInGamer gamer in signedInGamersPlaying)
            {
                if (gamer.PlayerIndex == playerIndex)
                    return gamer;
            }
            return null;
        }

        // Another player has left the session
        private void networking_PlayerLeft(object sender, GamerLeftEventArgs e)
        {
            UpdateGamers();
        }

        // Another player has joined the session that we hosted
        private void networking_PlayerJoined(object sender, GamerJoinedEventArgs e)
        {
            // A remote joiner is handled like a found game, which sets readiness and starts the
            // waiting prompt. A local joiner is marked ready at once.
            if (!e.Gamer.IsLocal)
            {
                networking_GameFound(sender, EventArgs.Empty);
            }
            else
            {
                e.Gamer.IsReady = true;
            }
            UpdateGamers();
        }

        // A game has been found on the network (by matchmaking or host invite)
        public void networking_GameFound(object sender, EventArgs e)
        {
            // Localgamers are ready to go, and host needs to tell the clients when to start
            foreach (LocalNetworkGamer gamer in networking.LocalGamers)
            {
                gamer.IsReady = networking.IsHost;
            }
            if (!networking.IsHost)
            {
                SetStartOptions(false);
                networking.RequestSeed();
            }

            showWaitingText = true;
            SetWaitingText();
            inOnlineGame = true;

            showSearchingText = false;
            SetSearchingText(showSearchingText);
        }

        /// <summary>
        /// The host's seed has arrived, so every local gamer on this machine is marked ready; until
        /// then a client's gamers hold back IsEveryoneReady on the host.
        /// </summary>
        protected void networking_SeedReceived(object sender, EventArgs e)
        {
            foreach (LocalNetworkGamer gamer in networking.LocalGamers)
            {
                gamer.IsReady = true;
            }
        }

        // Host tells us it's time to start
        private void networking_GameStarted(object sender, GameStartedEventArgs e)
        {
            // Only sets a flag; Update reads it on its next pass and moves to NextState.
            remoteGameStarted = true;
        }

	    /// <summary>
	    /// Draws the grid, then the HUD under the m_players lock shared with UpdateGamers, then the
	    /// game-full overlay and the buy prompt, all inside one Begin/End pair before the base
	    /// render.
	    /// </summary>
	    public override void Render()
        {
            spriteBatch.Begin();
            menuRenderer.Draw(spriteBatch);

            // Render HUD

            // Iterate through the players and draw their HUD sections (gamer pic, name, icon)
            lock (m_players)
            {
                DrawHUD(false);
            }

            if (gameFullTimeout > 0)
                spriteBatch.Draw(texGameFull, new Vector2(475, 525), Color.White);

            RenderPressXToBuy();

            spriteBatch.End();
            base.Render();
        }
    }
}
