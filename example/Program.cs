using System;

public static class Program
{
    // Progress is kept beside the program unless a folder is named, as each install keeps its own.
    public static void Main(string[] args)
    {
        Host host = new Host(args.Length > 0 ? args[0] : AppContext.BaseDirectory);
        host.Launch();
        Console.WriteLine(host.ScreenLine());

        // The end of input closes the app, as quit does.
        while (host.Do(Console.ReadLine() ?? "quit"))
            Console.WriteLine(host.ScreenLine());
    }
}
