// Stand-in entry point: runs the in-memory WeldeVio workshop API until Ctrl+C.
using System;
using Microsoft.Extensions.Configuration;

IConfiguration config = new ConfigurationBuilder().AddEnvironmentVariables().AddCommandLine(args).Build();
var options = new WorkshopServerOptions
{
    Port = config.GetValue("Port", 5080),
    UsersFile = config["UsersFile"],
    MinimumVersion = config["MinimumVersion"] ?? "v0.0.0",
    InstallerFile = config["InstallerFile"],
};
WorkshopServer server = await WorkshopServer.StartAsync(options);
Console.WriteLine(server.Url);
await server.WaitForShutdownAsync();
await server.DisposeAsync();
