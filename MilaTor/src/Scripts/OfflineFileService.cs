using System;
using System.IO;
using MilaTor.Models;
using Xamarin.Essentials;

namespace MilaTor.Scripts
{
    /// <summary>
    /// The offline player's files on the device. The player (Player/modern.html) reads the course
    /// to play from Player/configuration.js, which holds the current item's player configuration.
    /// </summary>
    public class OfflineFileService
    {
        /// <summary>
        /// The folder of the offline player, in the app's private files.
        /// </summary>
        public static string PlayerDirectory => Path.Combine(FileSystem.AppDataDirectory, "Player");

        public static string PlayerConfigurationFile => Path.Combine(PlayerDirectory, "configuration.js");

        /// <summary>
        /// Writes the item's player configuration to configuration.js; false when there is none to
        /// write or the file cannot be written.
        /// </summary>
        public static bool UpdatePlayerConfigurationFileOnDevice(CourseItem item)
        {
            try
            {
                if (item == null || string.IsNullOrEmpty(item.PlayerConfiguration))
                    return false;

                Directory.CreateDirectory(PlayerDirectory);
                File.WriteAllText(PlayerConfigurationFile, item.PlayerConfiguration);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("\tERROR: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The player configuration stored on the device, or an empty string when there is none.
        /// </summary>
        public static string GetPlayerConfigurationFromFile()
        {
            try
            {
                if (!File.Exists(PlayerConfigurationFile))
                    return string.Empty;

                return File.ReadAllText(PlayerConfigurationFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine("\tERROR: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
