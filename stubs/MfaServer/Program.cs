// The MFA server stand-in's console: its argument is the loopback address to listen on.
using System;
using System.Threading;

string address = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
var server = new MfaServer.Server(address);
server.Start();
Console.WriteLine("MFA server stand-in listening on " + address);
Thread.Sleep(Timeout.Infinite);
