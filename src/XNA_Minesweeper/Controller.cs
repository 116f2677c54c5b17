using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNA_Minesweeper
{
    /// <summary>
    /// The face buttons of a controller, usable as indices.
    /// </summary>
    public enum ControllerButtons
    {
        /// <summary>
        /// Values start at 0 and run without gaps so each button can index a four-slot array. Keep
        /// them contiguous.
        /// </summary>
        A = 0,
        B = 1,
        X = 2,
        Y = 3
    };

    /// <summary>
    /// Matches the number of thumbsticks available on controller.
    /// </summary>
    public enum ControllerThumbsticks { Left, Right };
}
