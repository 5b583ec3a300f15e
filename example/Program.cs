/*
 * Drives one LetsTradeHost through its whole cycle from the command line. It loads LetsTrade from
 * the first argument's folder and logs into the second. It then checks for an update, downloads it
 * into the third and executes it, printing each result and every progress event.
 */
using System;
using System.Collections.ObjectModel;

using Rendazo.MeinGeld.LetsTrade.Host;

// Runs every job of the host: see README.
internal static class Program
{
    private static void Main(string[] args)
    {
        // All three arguments are required; with fewer, this throws IndexOutOfRangeException
        // before the host exists.
        string ltPath = args[0], logPath = args[1], downloadFolder = args[2];
        var bankCodes = new Collection<string>();
        using (var host = new LetsTradeHost(ltPath, logPath, "example", null))
        {
            host.AppDomainUnloaded += (sender, e) => Console.WriteLine("AppDomainUnloaded");
            host.DownloadUpdate += (sender, e) => Console.WriteLine($"  {e.State}: {e.BytesRecieved}/{e.TotalBytes} bytes, {e.ProgressPercentage}%");
            host.ExecuteUpdateCallback += (sender, e) => Console.WriteLine($"  {e.ProgressCurrentValue}/{e.ProgressMaxValue}: {e.Message}");
            host.EnableLogging(true);
            host.Load();
            Console.WriteLine($"Loaded: {host.LetsTradeLoaded}, adapter: {host.GetAdapter() != null}, mutex: {LetsTradeHost.MutexName(ltPath)}");

            host.InitLetsTradeUpdater();
            var info = host.GetUpdateInfo(DateTime.Now, false, bankCodes, false).Result;
            Console.WriteLine($"GetUpdateInfo: {info.ExceptionType}, available: {info.UpdateAvailable} {info.UpdateInfos?.Version}");
            var download = host.DownloadLastUpdate(downloadFolder, DateTime.Now, false, bankCodes, false).Result;
            Console.WriteLine($"DownloadLastUpdate: {download.ExceptionType}, {download.Path}, already there: {download.FileAlreadyExisting}");
            // ExecuteUpdate takes no path. The update tests show that it installs the host's
            // latest download and reports DownloadFailed when there is none, so it has to come
            // after DownloadLastUpdate.
            Console.WriteLine($"ExecuteUpdate: {host.ExecuteUpdate(false, true, true).Result.ExceptionType}, loaded: {host.LetsTradeLoaded}");
            host.Unload();
        }
    }
}
