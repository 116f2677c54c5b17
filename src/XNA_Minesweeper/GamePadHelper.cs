/*
 * Tracks the keyboard and four gamepads from frame to frame, so screens can ask whether a key or
 * button is held, newly pressed or newly released. IsPressed, IsTriggered and IsReleased each
 * accept either a key or a pad button. Update runs once per frame as a game component and shifts
 * current states into previous ones before reading new ones, so every edge query compares two
 * consecutive frames. Reset makes the A button ignored until it is released on pads that hold it
 * at that moment. SetVibration queues rumble, which Update sends and later switches off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNA_Minesweeper
{
	public class GamePadHelper : GameComponent
	{
		public GamePadHelper(Game game) : base(game)
		{			
		}

		/// <summary>
		/// Indexed by PlayerIndex, 0 to 3, for all four pads.
		/// </summary>
		GamePadState[] m_lastGamePadState = new GamePadState[4];
		GamePadState[] m_currGamePadState = new GamePadState[4];
		/// <summary>
		/// While non-zero, A reports neither pressed nor released. The step through 1 means the
		/// frame in which A comes up reports no release either.
		/// </summary>
		short[] m_waitTillNextA = {0, 0, 0, 0}; // 2 -> A is down already and wait for it to go up 
												// 1 -> A is up, skip one more frame
												// 0 -> normal state
		public KeyboardState prevKeyboardState = new KeyboardState();
        /// <summary>
        /// Both keyboard states are overwritten by every Update, so values written from outside
        /// last only one frame.
        /// </summary>
        public KeyboardState currKeyboardState = new KeyboardState();

		// workaround, because vibration can take multiple frames
		struct VibrationStatus
		{
			/// <summary>
			/// Milliseconds, because Update subtracts ElapsedGameTime.TotalMilliseconds.
			/// </summary>
			public float TimeLeft;
			public float Left;
			public float Right;
			/// <summary>
			/// Set by SetVibration so that Update sends the motor values to the pad exactly once.
			/// </summary>
			public bool StatusDirty;
		}
		VibrationStatus[] m_vibrationStatuses = new VibrationStatus[4];

		public GamePadState[] LastGamePadState
		{
			get { return m_lastGamePadState; }
		}

		public GamePadState[] CurrGamePadState
		{
			get { return m_currGamePadState; }
		}

		/// <summary>
		/// Pads holding A enter the wait state. Only player One's previous and current states are
		/// replaced with defaults, so until the next Update, queries for that pad see no input.
		/// </summary>
		public void Reset()
		{
			for (int i = 0; i < 4; ++i)
			{
				if (m_currGamePadState[i].IsButtonDown(Buttons.A))
				{
					m_waitTillNextA[i] = 2;
				}
			}

			m_lastGamePadState[(int) PlayerIndex.One] = new GamePadState();
			m_currGamePadState[(int) PlayerIndex.One] = new GamePadState();
		}

		/// <summary>
		/// Must run before any query in a frame, because every edge test compares the two snapshots
		/// taken here.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			// update the gamepad
			prevKeyboardState = currKeyboardState;
            currKeyboardState = Keyboard.GetState();

			for (uint playerIndex = 0; playerIndex < 4; ++playerIndex)
			{
				m_lastGamePadState[playerIndex] = m_currGamePadState[playerIndex];
				m_currGamePadState[playerIndex] = GamePad.GetState((PlayerIndex) playerIndex);

				// 2 → 1 once A reads up, then 1 → 0 on the following frame, after which A behaves
				// normally.
				if (m_waitTillNextA[playerIndex] == 2)
				{
					if (m_currGamePadState[playerIndex].IsButtonUp(Buttons.A))
					{
						m_waitTillNextA[playerIndex]--;
					}
				}
				else if (m_waitTillNextA[playerIndex] == 1)
				{
					m_waitTillNextA[playerIndex]--;
				}

				// workaround for vibration
				if (m_vibrationStatuses[playerIndex].TimeLeft >= 0)
				{
					if (m_vibrationStatuses[playerIndex].StatusDirty)
					{
						m_vibrationStatuses[playerIndex].StatusDirty = false;
						GamePad.SetVibration((PlayerIndex) playerIndex, m_vibrationStatuses[playerIndex].Left, m_vibrationStatuses[playerIndex].Right);
					}

					m_vibrationStatuses[playerIndex].TimeLeft -= (float) gameTime.ElapsedGameTime.TotalMilliseconds;

					if (m_vibrationStatuses[playerIndex].TimeLeft < 0)
					{
						// Runs once, in the frame TimeLeft drops below zero, after which this
						// block is skipped.
						GamePad.SetVibration((PlayerIndex) playerIndex, 0, 0);
					}
				}
			}
		}

		public bool IsButtonPressed(PlayerIndex playerIndex, Buttons button)
		{
			// A suppressed A counts as not pressed, so IsButtonTriggered and IsPressed ignore it
			// too.
			if (button == Buttons.A && m_waitTillNextA[(int) playerIndex] > 0)
				return false;

			return m_currGamePadState[(int) playerIndex].IsButtonDown(button);
		}

		public bool IsButtonTriggered(PlayerIndex playerIndex, Buttons button)
		{
			// Newly pressed means up last frame and down now, subject to the A suppression in
			// IsButtonPressed.
			return m_lastGamePadState[(int) playerIndex].IsButtonUp(button) && IsButtonPressed(playerIndex, button);
		}

		public bool IsButtonReleased(PlayerIndex playerIndex, Buttons button)
		{
			if (button == Buttons.A && m_waitTillNextA[(int) playerIndex] > 0)
				return false;

			return m_lastGamePadState[(int) playerIndex].IsButtonDown(button) && m_currGamePadState[(int) playerIndex].IsButtonUp(button);
		}

		public bool IsJoystickTriggered(PlayerIndex playerIndex, ControllerThumbsticks thumbstick)
		{
			if (thumbstick == ControllerThumbsticks.Left)
			{
				// Tests for an exact zero length: the stick counts as triggered when it leaves
				// zero and as released when it returns there.
				if (m_lastGamePadState[(int) playerIndex].ThumbSticks.Left.Length() == 0 &&
					m_currGamePadState[(int) playerIndex].ThumbSticks.Left.Length() != 0)
					return true;
				else
					return false;
			}
			else
			{
				if (m_lastGamePadState[(int) playerIndex].ThumbSticks.Right.Length() == 0 &&
					m_currGamePadState[(int) playerIndex].ThumbSticks.Right.Length() != 0)
					return true;
				else
					return false;
			}
		}

		public bool IsJoystickReleased(PlayerIndex playerIndex, ControllerThumbsticks thumbstick)
		{
			if (thumbstick == ControllerThumbsticks.Left)
			{
				if (m_lastGamePadState[(int) playerIndex].ThumbSticks.Left.Length() != 0 &&
					m_currGamePadState[(int) playerIndex].ThumbSticks.Left.Length() == 0)
					return true;
				else
					return false;
			}
			else
			{
				if (m_lastGamePadState[(int) playerIndex].ThumbSticks.Right.Length() != 0 &&
					m_currGamePadState[(int) playerIndex].ThumbSticks.Right.Length() == 0)
					return true;
				else
					return false;
			}
		}

		public Vector2 GetJoystickValue(PlayerIndex playerIndex, ControllerThumbsticks thumbstick)
		{
			if (thumbstick == ControllerThumbsticks.Left)
				return m_currGamePadState[(int) playerIndex].ThumbSticks.Left;
			else
				return m_currGamePadState[(int) playerIndex].ThumbSticks.Right;
		}
		
		public bool IsDPadPressed(PlayerIndex playerIndex)
		{
			// True if any of the four D-pad directions is held.
			if (m_currGamePadState[(int) playerIndex].DPad.Left == ButtonState.Pressed ||
				m_currGamePadState[(int) playerIndex].DPad.Right == ButtonState.Pressed ||
				m_currGamePadState[(int) playerIndex].DPad.Up == ButtonState.Pressed ||
				m_currGamePadState[(int) playerIndex].DPad.Down == ButtonState.Pressed)
				return true;

			return false;
		}

		public bool IsDPadTriggered(PlayerIndex playerIndex)
		{
			// True if any D-pad direction went from released to pressed in this frame.
			if ((m_lastGamePadState[(int) playerIndex].DPad.Left == ButtonState.Released && m_currGamePadState[(int) playerIndex].DPad.Left == ButtonState.Pressed) ||
				(m_lastGamePadState[(int) playerIndex].DPad.Right == ButtonState.Released && m_currGamePadState[(int) playerIndex].DPad.Right == ButtonState.Pressed) ||
				(m_lastGamePadState[(int) playerIndex].DPad.Up == ButtonState.Released && m_currGamePadState[(int) playerIndex].DPad.Up == ButtonState.Pressed) ||
				(m_lastGamePadState[(int) playerIndex].DPad.Down == ButtonState.Released && m_currGamePadState[(int) playerIndex].DPad.Down == ButtonState.Pressed))
				return true;

			return false;
		}

		public bool IsPressed(Keys key, Buttons button, PlayerIndex playerIndex)
        {
            bool pressed = false;

            // Either source counts; the keyboard is checked first, and the pad check keeps the A
            // suppression.
            if (currKeyboardState.IsKeyDown(key))
                pressed = true;
            else if (IsButtonPressed(playerIndex, button))
                pressed = true;

            return pressed;
        }

        public bool IsTriggered(Keys key, Buttons button, PlayerIndex playerIndex)
        {
            bool triggered = false;

            if (IsKeyboardTriggered(key))
                triggered = true;
            else if (IsButtonTriggered(playerIndex, button))
                triggered = true;

            return triggered;
        }


        public bool IsReleased(Keys key, Buttons button, PlayerIndex playerIndex)
        {
            bool released = false;

            if (IsKeyboardReleased(key))
                released = true;
            else if (IsButtonReleased(playerIndex, button))
                released = true;

            return released;
        }


        /// <summary>
        /// Needs two Updates to have run, because it compares the previous and current keyboard
        /// snapshots.
        /// </summary>
        public bool IsKeyboardTriggered(Keys key)
        {
            return (prevKeyboardState.IsKeyUp(key) && currKeyboardState.IsKeyDown(key));
        }

        public bool IsKeyboardReleased(Keys key)
        {
            return (prevKeyboardState.IsKeyDown(key) && currKeyboardState.IsKeyUp(key));
        }

		/// <summary>
		/// Nothing reaches the pad until the next Update; time is in milliseconds, and calling
		/// again overwrites any rumble still running.
		/// </summary>
		public void SetVibration(PlayerIndex playerIndex, float left, float right, float time)
		{
			m_vibrationStatuses[(int) playerIndex].Left = left;
			m_vibrationStatuses[(int) playerIndex].Right = right;
			m_vibrationStatuses[(int) playerIndex].StatusDirty = true;
			m_vibrationStatuses[(int) playerIndex].TimeLeft = time;
		}
	}
}
