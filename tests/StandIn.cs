using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Valvanix.BasecampBugReporter;
using Xunit;

// The tests set process-wide environment variables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valvanix.Tests
{
    /// <summary>
    /// Starts the Basecamp stand-in in-process on a free port, and points BasecampApi at it and
    /// ApplicationData (where auth.txt lives) at a folder of the test's own.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        public const string AccessToken = "stand-in-access-token";
        public const string RefreshToken = "stand-in-refresh-token";

        public readonly BasecampServer.BasecampServer Server;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public string AuthFile => Path.Combine(Folder, "Valvanix", "BasecampBugReporter", "auth.txt");

        public StandIn()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new BasecampServer.BasecampServer(port, Path.Combine(Folder, "uploads"));
            Server.Start();
            Environment.SetEnvironmentVariable("BASECAMP_LAUNCHPAD_URL", Server.Address);
        }

        /// <summary>
        /// Saves the tokens in auth.txt as Basecamp writes them, then signs in as a caller does.
        /// </summary>
        public Basecamp SignIn(string projectName = "Game", string accessToken = AccessToken, DateTime? expiration = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(AuthFile));
            File.WriteAllLines(AuthFile, new[] { accessToken, RefreshToken, (expiration ?? DateTime.Now.AddDays(1)).ToBinary().ToString() });
            var basecamp = new Basecamp(projectName);
            basecamp.Initialize();
            basecamp.WaitForInitialization();
            return basecamp;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
