/*
 * Runs the single Game1 instance and disposes it once Run returns.
 */
namespace XNA_Minesweeper
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Game1 game = Game1.Instance)
            {
                game.Run();
            }
        }
    }
}
