// Does iikoFront's part, with the stand-ins: FrontHost <order sum>
// Starts the terminal stand-in, points the plug-in's configuration at it, starts the plug-in as iikoFront would,
// then pays an order of that sum with N-Genius, refunds it and closes the cafe session.
using System;
using System.Globalization;
using System.IO;
using NGeniusTerminal;
using Plugin.App;
using Resto.Front.Api;

var sum = decimal.Parse(args.Length > 0 ? args[0] : "12.50", CultureInfo.InvariantCulture);
var port = Terminal.FreePort();
using var terminal = new Terminal(port, 100000, Console.Out);
File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "NGeniusConfiguration.json"),
    $"{{ \"Address\": \"http://127.0.0.1:{port}/\" }}");

var front = new InMemoryFront(Console.In, Console.Out);
using var plugin = new NGeniusPlugin();
var order = front.CreateOrder(sum);
front.AddPayment(order, sum);
Step($"Pay order {order.Number} of {sum}", () => front.Pay(order));
Step($"Refund order {order.Number}", () => front.ReturnPayment(order));
Step("Close the cafe session", front.CloseCafeSession);

static void Step(string name, Action action)
{
    try
    {
        action();
        Console.WriteLine($"{name}: done");
    }
    catch (Exception exception)
    {
        Console.WriteLine($"{name}: failed - {exception.Message}");
    }
}
