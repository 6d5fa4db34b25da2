using System.IO.Pipes;
using VidSafeProject.Utils;
using Xunit;

namespace VidSafeProject.Utils.Tests
{
    public class NamedPipeServerTests
    {
        [Fact]
        public async Task ServesTheArgumentsToEachClientInTurnUntilStopped()
        {
            string pipeName = $"utils_test_{Environment.ProcessId}";
            var server = new NamedPipeServer(pipeName);
            Task serving = server.StartServerAsync("--open 42");

            // A client that leaves before its line is written costs the later clients nothing.
            using (var leaving = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                await leaving.ConnectAsync(5000);
            }

            Assert.Equal("--open 42" + Environment.NewLine, await ReadAllFromPipe(pipeName));
            Assert.Equal("--open 42" + Environment.NewLine, await ReadAllFromPipe(pipeName));

            server.StopServer();
            await serving.WaitAsync(TimeSpan.FromSeconds(5));
        }

        private static async Task<string> ReadAllFromPipe(string pipeName)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                    await client.ConnectAsync(5000);
                    using var reader = new StreamReader(client);
                    return await reader.ReadToEndAsync();
                }
                catch (IOException) when (attempt < 5)
                {
                    // On Unix a client that connects while the server swaps its pipe instance is
                    // reset, as a Windows client would find the pipe busy; it connects again.
                    await Task.Delay(100);
                }
            }
        }
    }
}
