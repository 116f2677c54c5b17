/*
 * Shows a fixed credits screen: Update sends the game back to the main menu once quit is triggered
 * and otherwise checks the buy prompt, while Render draws the text and buy prompt in its own
 * sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XNA_Minesweeper.Menus
{
    public class CreditsMenu : MenuBase
    {
        public CreditsMenu(GraphicsDeviceManager gdm, MenuRenderer mr) :
            base(gdm)
        {
        }

        public override bool Update(GameTime gameTime)
        {
            if (CheckQuitTriggered())
            {
                GameManager.GameStateData.GameState = GameState.MainMenu;
                // False only on this path, after the state has already moved to the main menu;
                // every other frame returns true.
                return false;
            }

            CheckXToBuy();

            return true;
        }

        public override void Render()
        {
            spriteBatch.Begin();
            spriteBatch.DrawString(menuFont, "Credits Here!", new Vector2(300, 200), Color.Red);
            RenderPressXToBuy();
            spriteBatch.End();

            base.Render();
        }
    }
}
