/*
 * Holds one board cell: Type is what the cell really contains and VisibleType what is shown, which
 * starts as TileDefault, along with a highlight flag and the number of the player who clicked it.
 */
using Microsoft.Xna.Framework;

namespace XNA_Minesweeper
{
    public class Tile
    {
        private TileType m_type;
        private TileType m_visibleType;
        private int m_playerNumClicked;
        public Vector2 m_pos = new Vector2();

        /// <summary>
        /// The default cell is blank underneath and covered on top, with position (0, 0).
        /// </summary>
        public Tile()
        {
            m_type = TileType.TileBlank;
            m_visibleType = TileType.TileDefault;
            m_playerNumClicked = 0;
        }

        public Tile(TileType type, Vector2 pos)
        {
            m_type = type;
            m_visibleType = TileType.TileDefault;
            m_pos = pos;
        }

        public TileType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        public TileType VisibleType
        {
            get { return m_visibleType; }
            set { m_visibleType = value; }
        }
        public bool Highlighted { get; set; }
        public int ClickedByPlayerNum
        {
            get { return m_playerNumClicked; }
            set { m_playerNumClicked = value; }
        }
    }
}
