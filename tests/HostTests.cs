/*
 * Tests the host's load lifecycle and loader log against a new temporary LetsTrade folder for each
 * test. Loading must hold a named mutex and an adapter until Unload or Dispose, and a missing
 * folder must be traced and rethrown. The log must be written only while enabled, and mutex names
 * are derived from the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using LetsTradeLoader.Exceptions;
using Rendazo.MeinGeld.LetsTrade.Host;
using Xunit;

public class HostTests
{
    /// <summary>
    /// xunit builds a new instance for every test, so each test gets its own empty folder.
    /// </summary>
    private readonly string _ltPath = NewFolder();

    internal static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    [Fact]
    public void LoadHoldsMutexAndAdapterUntilUnloadOrDispose()
    {
        var host = new LetsTradeHost(_ltPath, _ltPath, "test", Guid.NewGuid());
        var unloaded = 0;
        host.AppDomainUnloaded += (sender, e) => unloaded++;

        host.Load();
        Assert.True(host.LetsTradeLoaded);
        Assert.NotNull(host.GetAdapter());
        Assert.True(Mutex.TryOpenExisting(LetsTradeHost.MutexName(_ltPath), out var mutex));
        mutex.Dispose();

        host.Unload();
        // One Unload raises AppDomainUnloaded once, clears the loaded flag and drops the adapter.
        Assert.Equal((1, false, null), (unloaded, host.LetsTradeLoaded, host.GetAdapter()));
        host.Load();
        host.Dispose();
        // Disposing a loaded host unloads it, which raises the event a second time.
        Assert.Equal((2, false), (unloaded, host.LetsTradeLoaded));
    }

    [Fact]
    public void LoadOnMissingFolderLogsAndRethrows()
    {
        var host = new LetsTradeHost(Path.Combine(_ltPath, "missing"), _ltPath, "test", null);
        var log = new StringWriter();
        // The listener is named so it can be removed by name; it captures what is traced, and the
        // test looks for the exception's type name there.
        Trace.Listeners.Add(new TextWriterTraceListener(log, "test"));
        Assert.Throws<LetsTradeInitializeException>(() => host.Load());
        Trace.Listeners.Remove("test");
        Assert.Contains(nameof(LetsTradeInitializeException), log.ToString());
    }

    [Fact]
    public void EnableLoggingWritesTheLoaderLogUntilSwitchedOff()
    {
        var host = new LetsTradeHost(_ltPath, _ltPath, "test", null);
        var file = Path.Combine(_ltPath, "LTLoaderLog.log");

        host.EnableLogging(true);
        host.Load();
        var lines = File.ReadAllLines(file);
        // Two lines: the header written when the file logger is added, and the line written by
        // Load.
        Assert.Equal(2, lines.Length);

        host.EnableLogging(false);
        host.Unload();
        // With logging switched off, Unload adds nothing, so the file still holds the same two
        // lines.
        Assert.Equal(lines, File.ReadAllLines(file));
    }

    [Fact]
    public void MutexNameReplacesBackslashesAndColons()
    {
        // Each backslash and colon becomes an underscore, so C:\LT turns into C__LT after the
        // Global\LETSTRADE_ prefix.
        Assert.Equal(@"Global\LETSTRADE_C__LT", LetsTradeHost.MutexName(@"C:\LT"));
    }
}
