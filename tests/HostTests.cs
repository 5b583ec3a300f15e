using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using LetsTradeLoader.Exceptions;
using Rendazo.MeinGeld.LetsTrade.Host;
using Xunit;

public class HostTests
{
    private readonly string _ltPath = NewFolder();
    private readonly string _logPath = NewFolder();

    internal static string NewFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    }

    [Fact]
    public void LoadHoldsMutexAndAdapterUntilUnload()
    {
        var host = new LetsTradeHost(_ltPath, _logPath, "test", Guid.NewGuid());
        var unloaded = 0;
        host.AppDomainUnloaded += (sender, e) => unloaded++;

        host.Load();
        Assert.True(host.LetsTradeLoaded);
        Assert.NotNull(host.GetAdapter());
        Assert.True(Mutex.TryOpenExisting(LetsTradeHost.MutexName(_ltPath), out var mutex));
        mutex.Dispose();

        host.Unload();
        Assert.Equal(1, unloaded);
        Assert.False(host.LetsTradeLoaded);
        Assert.Null(host.GetAdapter());
    }

    [Fact]
    public void DisposeUnloads()
    {
        var host = new LetsTradeHost(_ltPath, _logPath, "test", null);
        var unloaded = 0;
        host.AppDomainUnloaded += (sender, e) => unloaded++;
        host.Load();

        host.Dispose();
        Assert.Equal(1, unloaded);
        Assert.False(host.LetsTradeLoaded);
    }

    [Fact]
    public void LoadOnMissingFolderLogsAndRethrows()
    {
        var host = new LetsTradeHost(Path.Combine(_ltPath, "missing"), _logPath, "test", null);
        var log = new StringWriter();
        var listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            Assert.Throws<LetsTradeInitializeException>(() => host.Load());
        }
        finally
        {
            Trace.Listeners.Remove(listener);
        }
        Assert.Contains(nameof(LetsTradeInitializeException), log.ToString());
        Assert.False(host.LetsTradeLoaded);
    }

    [Fact]
    public void EnableLoggingWritesTheLoaderLogUntilSwitchedOff()
    {
        var host = new LetsTradeHost(_ltPath, _logPath, "test", null);
        var file = Path.Combine(_logPath, "LTLoaderLog.log");

        host.EnableLogging(true);
        host.Load();
        var lines = File.ReadAllLines(file);
        Assert.Contains(_ltPath, lines[0]);
        Assert.Contains("loaded", lines[1]);

        host.EnableLogging(false);
        host.Unload();
        Assert.Equal(lines, File.ReadAllLines(file));
    }

    [Fact]
    public void MutexNameReplacesBackslashesAndColons()
    {
        Assert.Equal(@"Global\LETSTRADE_C__LT", LetsTradeHost.MutexName(@"C:\LT"));
    }
}
