// Stand-in of an Exchange Web Services endpoint: EwsServer DATA.json CERT.pem KEY.pem [PORT], until stopped.
using System;
using System.IO;
using EwsServer;

await using var server = new EwsStandIn(File.ReadAllText(args[0]), args.Length > 3 ? int.Parse(args[3]) : 5443, args[1], args[2]);
Console.WriteLine("Exchange Web Services stand-in at " + server.Address);
await server.WaitForShutdownAsync();
