using System;

using Rendazo.MeinGeld.LetsTrade.Host;

// Hosts the LetsTrade component found at ltPath, as the program does, and logs to logPath.
internal static class Program
{
    private static void Main(string[] args)
    {
        string ltPath = args[0], logPath = args[1];
        using (var host = new LetsTradeHost(ltPath, logPath, "example", null))
        {
            host.AppDomainUnloaded += (sender, e) => Console.WriteLine("AppDomainUnloaded");
            host.EnableLogging(true);
            host.Load();
            Console.WriteLine($"LetsTradeLoaded: {host.LetsTradeLoaded}");
            Console.WriteLine($"Adapter: {(host.GetAdapter() != null ? "yes" : "none")}");
            Console.WriteLine($"Mutex: {LetsTradeHost.MutexName(ltPath)}");
            host.Unload();
            Console.WriteLine($"LetsTradeLoaded: {host.LetsTradeLoaded}");
        }
    }
}
