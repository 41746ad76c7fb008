// The start: does the host platform's part. It opens the app on the headless host stand-in, prints the page,
// then reads the finger's commands from stdin, one a line, and prints the page after each.
// Usage: dotnet run --project example [-- PREFERENCES.json]
using System.Collections.Concurrent;

var preferences = args.Length > 0 ? args[0] : "preferences.json";
var host = new Headless.Host(Transmission.Manager.MauiProgram.CreateMauiApp, preferences);
Console.Write(host.Screen());

var commands = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line) commands.Add(line);
    commands.CompleteAdding();
}) { IsBackground = true }.Start();

while (!commands.IsCompleted)
{
    host.Loop.Pump(10);
    if (!commands.TryTake(out var command, 40) || command.Trim() == "") continue;
    Console.WriteLine("> " + command);
    try
    {
        // open PATH: the .torrent file that Android hands over when a file is opened with the app.
        if (command.StartsWith("open "))
            host.Await(Transmission.Manager.App.Client.AddTorrentFileAndroid(new MemoryStream(File.ReadAllBytes(command[5..]))));
        else if (!host.Do(command))
            Console.WriteLine("commands: show | go ROUTE | tap NAME | set NAME VALUE | row LIST I [NAME] | menu LIST I TEXT | answer TEXT | pick PATH | open PATH | wait SECONDS | back");
    }
    catch (Exception e)
    {
        Console.WriteLine("! " + e.Message);
    }
    Console.Write(host.Screen());
}
