// Runs the back-end stand-in: dotnet run --project stubs/Server -- --urls https://127.0.0.1:5443
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

var i = Array.IndexOf(args, "--urls");
var app = Server.BackEnd.Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : "https://127.0.0.1:5443");
Console.WriteLine("Back-end stand-in listening on " + string.Join(", ", app.Urls) + " (/mobileapi/, /qsrmobileapi/)");
app.WaitForShutdown();
