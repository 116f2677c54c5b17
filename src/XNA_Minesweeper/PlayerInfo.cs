using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace XNA_Minesweeper
{
    /// <summary>
    /// This class should be used to store PLAYER INFO, not GAMERS info that comes with the
    /// networking object.  
    /// </summary>
    public class PlayerInfo
    {
        #region Fields
        // controls / cursor
        public bool IsCursorPosDirty;
        public Vector2 NonclippedCursorPos;
        public Vector2 CursorPos;
        public Vector2 LocalCursorPos;
        public bool PressedA;
        public bool PressedX;

        // info
        public bool NetworkPlayer;
        public NetworkGamer NetworkGamer;   // if this player is supposed to be a network player
        public bool InGame;                 // if this slot is in active game

        public PlayerIndex ControllerIndex;
        public int PlayerNum;        // for networking, "hostslot" in CoOp
        public string Gamertag;
        public Texture2D GamerPicture;

        // score
        public int Score;
        public bool IsScoreDirty;

        // lives
        public bool IsAlive;
        public int Lives;

        // gem gameplay animation
        public Vector2? GemAnimation;
        #endregion

        /// <summary>
        /// These identity fields are set only here. Reset leaves them alone, so a player keeps its
        /// slot and controller across rounds.
        /// </summary>
        public PlayerInfo()
        {
            NetworkPlayer = false;
            ControllerIndex = PlayerIndex.One;
            PlayerNum = 0;
            Gamertag = null;
            GamerPicture = null;
            InGame = true;

            Reset();
        }

        /// <summary>
        /// This clears per-round cursor, score, life and animation state. It does not touch
        /// NetworkPlayer, ControllerIndex, PlayerNum, Gamertag, GamerPicture or InGame.
        /// </summary>
        public void Reset()
        {
            NonclippedCursorPos = new Vector2(0.5f, 0.5f);
            CursorPos = Vector2.Zero;
            LocalCursorPos = Vector2.Zero;
            PressedA = false;
            IsCursorPosDirty = false;
            Score = 0;
            IsScoreDirty = false;
            // A reset player counts as alive with Lives at 0. The two fields are independent, and
            // the survivor ranking uses both.
            IsAlive = true;
            Lives = 0;
            GemAnimation = null;
        }
    }
}
