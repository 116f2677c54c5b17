/*
 * Keeps the solo best-time tables for three difficulties and stores them as XML in a storage
 * container. The constructor fills each table with five entries of 999.99. Load swaps in a saved
 * copy when the device and file exist, and UpdateSoloScore inserts a time, keeps the five lowest
 * and saves at once. Save and Load touch the disk only after Load has been given a storage device.
 * Any exception in either is caught and dropped, leaving the data in memory as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;


namespace XNA_Minesweeper
{
    public class SaveDataManager
    {
        /// <summary>
        /// The current tables, replaced as a whole when Load reads a file.
        /// </summary>
        SaveGameData data;

        StorageDevice storageDevice;


        public SaveDataManager()
        {
            data = new SaveGameData();
            data.EasyScores = new List<float>()
            {
                999.99f, 999.99f, 999.99f, 999.99f, 999.99f,
            };
            // Copies, so the three difficulties do not share one list.
            data.MediumScores = new List<float>(data.EasyScores);
            data.HardScores = new List<float>(data.EasyScores);
        }

        public void Save()
        {
            try
            {
                lock (storageDevice)
                {
                    if (storageDevice != null)
                    {
                        // Open a storage container.
                        using StorageContainer container = storageDevice.OpenContainer("XNAMinesweeper");


                        // Get the path of the save game.
                        string filename = Path.Combine(container.Path, "minesavegame.sav");

                        // Remove the old save game.
                        File.Delete(filename);

                        // Open the file, creating it if necessary.
                        using FileStream stream = File.Open(filename, FileMode.Create);

                        // Convert the object to XML data and put it in the stream.
                        XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                        // The whole SaveGameData object is written as XML into the freshly created
                        // file, replacing the previous save.
                        serializer.Serialize(stream, data);


                        // Close the file.
                        stream.Close();

                        container.Dispose();
                    }
                }
            }
            catch
            {
            }
        }

        public void Load(StorageDevice device)
        {
            // The device is kept even when null, which leaves Save with nothing to write to.
            storageDevice = device;
            if (storageDevice == null)
                return;
            try
            {
                lock (storageDevice)
                {
                    // Open a storage container.
                    using StorageContainer container = device.OpenContainer("XNAMinesweeper");

                    // Get the path of the save game.
                    string filename = Path.Combine(container.Path, "minesavegame.sav");


                    // Open the file if it exists.
                    if (File.Exists(filename))
                    {
                        using FileStream stream = File.Open(filename, FileMode.Open);
                        // Read the data from the file.
                        XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                        // If the file is missing or reading throws, the constructor's defaults
                        // stay in place.
                        data = serializer.Deserialize(stream) as SaveGameData;
                        stream.Close();
                    }
                    container.Dispose();
                }
            }
            catch
            {
            }


        }

        /// <summary>
        /// An ascending sort followed by dropping the last entry keeps the five lowest times.
        /// Adding 15 to 10, 20, 999.99, 999.99, 999.99 leaves 10, 15, 20, 999.99, 999.99. A time
        /// worse than all five is added and removed at once.
        /// </summary>
        public void UpdateSoloScore(SoloModeDifficulty difficulty, float newScore)
        {
            switch (difficulty)
            {
                case SoloModeDifficulty.EASY:
                    data.EasyScores.Add(newScore);
                    data.EasyScores.Sort();
                    data.EasyScores.RemoveAt(data.EasyScores.Count - 1);
                    break;

                case SoloModeDifficulty.MEDIUM:
                    data.MediumScores.Add(newScore);
                    data.MediumScores.Sort();
                    data.MediumScores.RemoveAt(data.MediumScores.Count - 1);
                    break;

                case SoloModeDifficulty.HARD:
                    data.HardScores.Add(newScore);
                    data.HardScores.Sort();
                    data.HardScores.RemoveAt(data.HardScores.Count - 1);
                    break;
            }

            // Saves even when the difficulty matched no case and nothing changed.
            Save();
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it alters the saved scores; an
        /// unknown difficulty gets a new empty list.
        /// </summary>
        public List<float> GetSoloHighScores(SoloModeDifficulty difficulty)
        {
            switch (difficulty)
            {
                case SoloModeDifficulty.EASY:
                    return data.EasyScores;

                case SoloModeDifficulty.MEDIUM:
                    return data.MediumScores;

                case SoloModeDifficulty.HARD:
                    return data.HardScores;

                default:
                    return new List<float>();
            }
        }

    }
}
