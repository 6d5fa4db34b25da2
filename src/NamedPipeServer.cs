/*
 * Hands the same text line to each client that connects to a named pipe, one connection at a time,
 * until stopped. StartServerAsync loops: it creates a fresh pipe instance, waits for a client,
 * writes the arguments line, then disposes the instance. StopServer cancels the shared token,
 * which ends the pending wait and the loop.
 */
using System.IO.Pipes;

namespace VidSafeProject.Utils
{
    public class NamedPipeServer
    {
        private readonly string pipeName;
        /// <summary>
        /// Created once per instance and never reset, so after StopServer any later
        /// StartServerAsync call returns at once without serving.
        /// </summary>
        private readonly CancellationTokenSource cts;

        public NamedPipeServer(string pipeName)
        {
            this.pipeName = pipeName;
            this.cts = new CancellationTokenSource();
        }

        public async Task StartServerAsync(string arguments)
        {
            try
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    // Ten is the instance limit for this pipe name, but the loop keeps only one
                    // instance open at a time.
                    using var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 10, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    Console.WriteLine("Named Pipe Server started, waiting for connection...");

                    await server.WaitForConnectionAsync(cts.Token);

                    try
                    {
                        using var writer = new StreamWriter(server) { AutoFlush = true };
                        await writer.WriteLineAsync(arguments);
                        await server.FlushAsync();
                    }
                    catch (IOException)
                    {
                        // The client left before the line was written; the next one is still served.
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("Server shutting down.");
            }
        }

        public void StopServer()
        {
            cts.Cancel();
        }
    }
}
