// Stand-in for the Discord desktop client's IPC pipe: answers the handshake and SET_ACTIVITY frames and records them.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

public class DiscordIpcServer : IDisposable
{
    private const string Ready = "{\"cmd\":\"DISPATCH\",\"evt\":\"READY\",\"data\":{\"v\":1,\"user\":{\"id\":\"0\",\"username\":\"standin\"}}}";

    private readonly string pipeName;
    private readonly TextWriter log;
    private readonly List<string> frames = new List<string>();
    private readonly List<NamedPipeServerStream> pipes = new List<NamedPipeServerStream>();
    private readonly CancellationTokenSource stop = new CancellationTokenSource();
    private Task acceptLoop;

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

    public void Start()
    {
        if (acceptLoop == null)
        {
            NamedPipeServerStream first = NewPipe();
            acceptLoop = Task.Run(() => AcceptLoopAsync(first));
        }
    }

    public void Dispose()
    {
        stop.Cancel();
        lock (pipes)
        {
            pipes.ForEach(p => p.Dispose());
            pipes.Clear();
        }
        acceptLoop?.Wait(2000);
    }

    private NamedPipeServerStream NewPipe()
    {
        var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        lock (pipes)
        {
            if (stop.IsCancellationRequested)
            {
                pipe.Dispose();
                throw new OperationCanceledException();
            }
            pipes.Add(pipe);
        }
        return pipe;
    }

    private void Close(NamedPipeServerStream pipe)
    {
        lock (pipes)
        {
            pipes.Remove(pipe);
        }
        pipe.Dispose();
    }

    private async Task AcceptLoopAsync(NamedPipeServerStream pipe)
    {
        try
        {
            while (true)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(stop.Token);
                    NamedPipeServerStream connected = pipe;
                    _ = Task.Run(() => ServeAsync(connected));
                }
                catch (IOException)
                {
                    Close(pipe);
                }
                pipe = NewPipe();
            }
        }
        catch (Exception)
        {
            Close(pipe);
        }
    }

    private async Task ServeAsync(NamedPipeServerStream pipe)
    {
        var replies = Channel.CreateBounded<byte[]>(new BoundedChannelOptions(64) { FullMode = BoundedChannelFullMode.DropWrite });
        using var done = CancellationTokenSource.CreateLinkedTokenSource(stop.Token);
        Task writer = WriteLoopAsync(pipe, replies.Reader, done.Token);
        try
        {
            var header = new byte[8];
            while (true)
            {
                await pipe.ReadExactlyAsync(header, done.Token);
                int op = BinaryPrimitives.ReadInt32LittleEndian(header);
                int length = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                if (length < 0 || length > 1 << 20)
                {
                    break;
                }
                var body = new byte[length];
                await pipe.ReadExactlyAsync(body, done.Token);
                string json = Encoding.UTF8.GetString(body);
                lock (frames)
                {
                    frames.Add(json);
                }
                lock (log)
                {
                    log.WriteLine("op " + op + ": " + json);
                }
                string reply = op == 0 ? Ready : op == 1 ? Reply(json) : null;
                if (reply != null)
                {
                    replies.Writer.TryWrite(Frame(1, reply));
                }
                else if (op == 3)
                {
                    replies.Writer.TryWrite(Frame(4, json));
                }
                else if (op == 2)
                {
                    break;
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            done.Cancel();
            await writer;
            Close(pipe);
        }
    }

    private static async Task WriteLoopAsync(Stream pipe, ChannelReader<byte[]> replies, CancellationToken token)
    {
        try
        {
            await foreach (byte[] frame in replies.ReadAllAsync(token))
            {
                await pipe.WriteAsync(frame, token);
                await pipe.FlushAsync(token);
            }
        }
        catch (Exception)
        {
        }
    }

    private static string Reply(string json)
    {
        try
        {
            JsonElement root = JsonSerializer.Deserialize<JsonElement>(json);
            string cmd = root.TryGetProperty("cmd", out JsonElement c) ? c.ToString() : null;
            string nonce = root.TryGetProperty("nonce", out JsonElement n) ? n.ToString() : null;
            return "{\"cmd\":" + JsonSerializer.Serialize(cmd) + ",\"evt\":null,\"nonce\":" + JsonSerializer.Serialize(nonce) + ",\"data\":{}}";
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static byte[] Frame(int op, string json)
    {
        byte[] body = Encoding.UTF8.GetBytes(json);
        var frame = new byte[8 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, op);
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), body.Length);
        body.CopyTo(frame, 8);
        return frame;
    }
}
