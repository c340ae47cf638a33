using System;
using System.IO;
using Common.Configuration;
using Microsoft.AspNetCore.Builder;
using TrainingSystem.Domain.Configuration;
using TrainingSystem.Domain.Configuration.DIConfigs;
using Xunit;

namespace MilaTor.Tests
{
    /// <summary>
    /// Starts the stand-in server in-process and configures the domain as the app does, once for all tests.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public WebApplication Server { get; }
        public string DataDirectory { get; } = Path.Combine(Path.GetTempPath(), "milator-tests-" + Guid.NewGuid().ToString("N"));

        public ServerFixture()
        {
            Directory.CreateDirectory(DataDirectory);
            Server = TrainingServer.Program.Start();
            MobileDIConfig.SQLITE_DIRECTORY = DataDirectory;
            MobileSysInit.Configure("{_PRIVATE_KEY_}", ConfigurationConstants.ConfigurationEnum.production);
        }

        public void Dispose()
        {
            Server.StopAsync().Wait();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
