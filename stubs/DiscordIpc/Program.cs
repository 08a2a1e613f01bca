// Stand-in entry point: serves the Discord IPC pipe "discord-ipc-0" until Ctrl+C.
using System;
using System.Threading;

using (var server = new DiscordIpcServer())
using (var stopped = new ManualResetEventSlim())
{
    Console.CancelKeyPress += (sender, e) =>
    {
        e.Cancel = true;
        stopped.Set();
    };
    server.Start();
    Console.WriteLine("Discord IPC stand-in listening on discord-ipc-0");
    stopped.Wait();
}
