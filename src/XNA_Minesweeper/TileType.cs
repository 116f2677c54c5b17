using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XNA_Minesweeper
{
    /// <summary>
    /// The different ways a tile can be presented to the player.
    /// </summary>
    public enum TileType
    {
        /// <summary>
        /// TileBlank through TileEight have values 0 to 8, so a count casts straight to its tile.
        /// For example, (TileType)3 is TileThree.
        /// </summary>
        TileBlank,
        TileOne,
        TileTwo,
        TileThree,
        TileFour,
        TileFive,
        TileSix,
        TileSeven,
        TileEight,
        TileFlag,
        TileBomb,
        TileBombWrong,
        TileGem,
        TileDefault
    };
}
