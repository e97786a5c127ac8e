// Stand-in for the N-Genius card terminal (a device): NGeniusTerminal <port> <card balance in minor units>
using System;
using System.Threading;

using var terminal = new NGeniusTerminal.Terminal(int.Parse(args[0]), long.Parse(args[1]), Console.Out);
Console.WriteLine($"N-Genius terminal stand-in on http://127.0.0.1:{args[0]}/");
Thread.Sleep(Timeout.Infinite);
