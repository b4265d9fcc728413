// The phone's part, from the command line: starts the app on a device folder, then runs one
// command a line from standard input and prints the screen after each.
using System;
using Example;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: example <device folder>");
    return 2;
}
var phone = new Phone(args[0], Console.Out);
phone.Start();
string line;
while (!phone.Ended && (line = Console.ReadLine()) != null)
{
    try
    {
        if (!phone.Do(line))
            break;
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
return 0;
