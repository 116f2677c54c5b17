namespace XNA_Minesweeper
{
    /// <summary>
    /// Indicates the difficulty of the game grid,
    /// dictates attributes such as size of grid,
    /// tile distribution and size.
    /// 
    /// This is a general enumeration - not all modes
    /// will make use of it.
    /// </summary>
    public enum SoloModeDifficulty
    {
        EASY,
        MEDIUM,
        HARD
    }

    /// <summary>
    /// Game state will indicate the status of the current game.
    /// </summary>
    public enum GameState
    {
		Quit,
        CreditsMenu,
        StartMenu,
        MainMenu,
        SoloMenu,
        MultiMenu,
		Tutorial,

        // BEGIN PLAY STATES!
		CoOpMenu,
		GemMenu,
        SurvivorMenu,
		ZonesMenu,

			// Ends
		SoloEnd,
		CoOpEnd,
		GemEnd,
		SurvivorEnd,
		ZonesEnd,

		/// <summary>
		/// These three follow the order of SoloModeDifficulty, so SoloEasy plus a difficulty's
		/// value gives its state. For example, SoloEasy + 2 is SoloHard.
		/// </summary>
		SoloEasy,
		SoloMedium,
		SoloHard,
        CoOp,
		Gem,
		Survivor,
		Zones
    }
}
