using System.IO;
using Common.Configuration;
using Microsoft.Extensions.Configuration;
using MilaTor.Data;
using TrainingSystem.Domain.Configuration;
using TrainingSystem.Domain.Configuration.DIConfigs;
using Xamarin.Essentials;

namespace MilaTor.App_Start
{
    /// <summary>
    /// Sets up the domain for the app: the production settings from the appsettings.json shipped
    /// beside the assemblies, the SQLite directory in the app's data folder, and the local course
    /// database.
    /// </summary>
    public static class Startup
    {
        public const string LocalDatabaseFileName = "LearningCenterLocal.db3";

        static bool initialized = false;

        public static void Initialize()
        {
            if (initialized)
                return;

            var settingsDirectory = Path.GetDirectoryName(typeof(Startup).Assembly.Location);
            var cb = new ConfigurationBuilder();
            cb.AddJsonFile(Path.Combine(settingsDirectory, "appsettings.json"), true);

            MobileDIConfig.SQLITE_DIRECTORY = FileSystem.AppDataDirectory;
            MobileSysInit.Configure(cb, ConfigurationConstants.ConfigurationEnum.production);

            App.DatabasePath = Path.Combine(FileSystem.AppDataDirectory, LocalDatabaseFileName);
            App.Database = new LearningCenterDBLocal();

            initialized = true;
        }
    }
}
