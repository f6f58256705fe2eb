using System;
using Bowser.RCVehicle.Example;

// Reads one host action per line from standard input until it ends; "tester" starts the keyboard harness.
using var host = new Host(Console.Out, args.Length > 0 && args[0] == "tester");
string line;
while ((line = Console.ReadLine()) != null)
{
    host.Do(line);
}
