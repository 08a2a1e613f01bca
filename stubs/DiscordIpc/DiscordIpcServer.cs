// Stand-in of the Discord client's IPC pipe: answers the handshake, acknowledges each frame and prints it.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class DiscordIpcServer : IDisposable
{
    /// <summary>
    /// A fixed READY with a placeholder user whatever the handshake sent, where the Discord client
    /// replies with the logged-in user.
    /// </summary>
    private const string Ready = "{\"cmd\":\"DISPATCH\",\"evt\":\"READY\",\"data\":{\"v\":1,\"user\":{\"id\":\"0\",\"username\":\"standin\"}}}";

    private readonly string pipeName;
    private readonly TextWriter log;
    private readonly List<string> frames = new List<string>();
    private readonly CancellationTokenSource stop = new CancellationTokenSource();

    public DiscordIpcServer(string pipeName = "discord-ipc-0", TextWriter log = null)
    {
        this.pipeName = pipeName;
        this.log = log ?? Console.Out;
    }

    public IReadOnlyList<string> Frames
    {
        get
        {
            lock (frames)
            {
                return frames.ToArray();
            }
        }
    }

    /// <summary>Accepts clients in the background, one after another or at the same time.</summary>
    public void Start()
    {
        Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(stop.Token);
                    _ = Task.Run(() => Serve(pipe));
                }
                catch (Exception)
                {
                    pipe.Dispose();
                }
            }
        });
    }

    public void Dispose()
    {
        stop.Cancel();
    }

    private async Task Serve(NamedPipeServerStream pipe)
    {
        using (pipe)
        {
            try
            {
                var header = new byte[8];
                while (true)
                {
                    await pipe.ReadExactlyAsync(header, stop.Token);
                    int op = BinaryPrimitives.ReadInt32LittleEndian(header);
                    var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
                    await pipe.ReadExactlyAsync(body, stop.Token);
                    string json = Encoding.UTF8.GetString(body);
                    lock (frames)
                    {
                        frames.Add(json);
                        log.WriteLine("op " + op + ": " + json);
                    }
                    await Write(pipe, op == 0 ? Ready : "{\"evt\":null,\"data\":{}}");
                }
            }
            catch (Exception)
            {
                // the client went away, or the stand-in stops
            }
        }
    }

    private async Task Write(Stream pipe, string json)
    {
        byte[] body = Encoding.UTF8.GetBytes(json);
        var frame = new byte[8 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, 1);
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), body.Length);
        body.CopyTo(frame, 8);
        await pipe.WriteAsync(frame, stop.Token);
    }
}
