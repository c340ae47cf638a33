using System;
using System.IO;
using Device;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace MilaTor.Tests
{
    /// <summary>
    /// Starts the stand-in server in-process, then the app on the device stand-in as the phone does
    /// (MainApplication, then the launcher activity), once for all tests.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public WebApplication Server { get; }
        public string DataDirectory { get; } = Path.Combine(Path.GetTempPath(), "milator-tests-" + Guid.NewGuid().ToString("N"));

        public ServerFixture()
        {
            Directory.CreateDirectory(DataDirectory);
            Environment.SetEnvironmentVariable("MILATOR_DATA", DataDirectory);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SNS", "http://127.0.0.1:5210/sns");
            Server = TrainingServer.Program.Start();
            Screen.Start();
        }

        public void Dispose()
        {
            Server.StopAsync().Wait();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
