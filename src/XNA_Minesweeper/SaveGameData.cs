/*
 * Holds lists of float scores for each difficulty in a serializable class.
 */
using System;
using System.Collections.Generic;

namespace XNA_Minesweeper
{
    /// <summary>
    /// The parameterless constructor leaves all three lists null.
    /// </summary>
    [Serializable]
    public class SaveGameData
    {
        public List<float> EasyScores;
        public List<float> MediumScores;
        public List<float> HardScores;

        /// <summary>
        /// For serializing.
        /// </summary>
        public SaveGameData()
        {
        }
    }
}
