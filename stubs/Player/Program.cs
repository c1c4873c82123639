// Stand-in for the Unity player: runs the scene about 60 frames a second. Console lines click a button by its
// label or type into the address field ("ip ADDRESS"); the end of input quits.
using System;
using System.Collections.Concurrent;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        var scene = new Scene(args.Length > 0 ? args[0] : "MyTcpListener");
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string read;
            while ((read = Console.ReadLine()) != null)
                lines.Add(read);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        string shown = null;
        for (int frame = 1; !lines.IsCompleted; frame++)
        {
            lines.TryTake(out string line);
            bool typing = line != null && line.StartsWith("ip ");
            scene.Frame(typing ? null : line, typing ? line.Substring(3) : null);
            if (frame % 60 == 0)
            {
                string pose = $"cube position {scene.cube.transform.position} rotation {scene.cube.transform.rotation}";
                if (pose != shown)
                    Console.WriteLine(shown = pose);
            }
            Thread.Sleep(16);
        }
        scene.Quit();
        Environment.Exit(0); // as Unity does, whatever the script's threads are still doing
    }
}
