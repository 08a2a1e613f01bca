// Stand-in entry point: serves the Discord IPC pipe "discord-ipc-0" until Ctrl+C (or SIGTERM).
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using (var server = new DiscordIpcServer())
{
    server.Start();
    Console.WriteLine("Discord IPC stand-in listening on discord-ipc-0");
    var stop = new TaskCompletionSource<bool>();
    Action<PosixSignalContext> handler = context =>
    {
        context.Cancel = true;
        stop.TrySetResult(true);
    };
    using (PosixSignalRegistration.Create(PosixSignal.SIGINT, handler))
    using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, handler))
    {
        await stop.Task;
    }
}
