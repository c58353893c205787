// Stand-in of Microsoft Graph's calendar endpoints: GraphServer DATA.json [PORT], until stopped.
using System;
using System.IO;
using System.Threading;
using GraphServer;

using var server = new GraphStandIn(File.ReadAllText(args[0]), args.Length > 1 ? int.Parse(args[1]) : 5080);
Console.WriteLine("Microsoft Graph stand-in at " + server.Address);
Thread.Sleep(Timeout.Infinite);
