/*
 * Tests the host's update cycle against an update service folder named by the LT_UPDATE_SERVICE
 * variable. In that folder, Offer writes an updates.xml listing the offers and one payload file
 * per offer. Each test also gets its own LetsTrade and download folders. The tests check that
 * check, download and execute turn the loader's outcomes into ExceptionType values and report
 * progress through the host's events. They also check that the alpha flag changes the logged
 * product name only when the process receives it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

using LetsTradeLoader.Results;
using Lt = Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types;
using Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types.Update;
using Rendazo.MeinGeld.LetsTrade.Host;
using Rendazo.MeinGeld.Services.Base;
using Xunit;

// One class, so that xunit runs these tests one at a time: they share LT_UPDATE_SERVICE.
public class UpdateTests
{
    private readonly string _service = HostTests.NewFolder(), _ltPath = HostTests.NewFolder(), _downloads = HostTests.NewFolder();
    private readonly List<UpdateInformation> _offers = new List<UpdateInformation>();
    private readonly LetsTradeHost _host;

    public UpdateTests()
    {
        // The updater reads this variable each time it reaches the service, so setting it here,
        // before the host exists, covers the whole test.
        Environment.SetEnvironmentVariable("LT_UPDATE_SERVICE", _service);
        _host = new LetsTradeHost(_ltPath, _ltPath, "test", null);
    }

    // Each field of the offer gets a value of its own.
    private UpdateInformation Offer(string version, int releasedDaysAgo)
    {
        // Version, ReleaseDate and IsMandatory are set first so the loop keeps them. Longs get 1,
        // 2, 3 and so on in the order GetProperties returns them. Each string still null becomes
        // its name plus the version, for example LtCompleteDllUrl5.1.0.
        var offer = new UpdateInformation { Version = version, ReleaseDate = DateTime.Today.AddDays(-releasedDaysAgo), IsMandatory = true };
        var number = 0L;
        foreach (var property in typeof(UpdateInformation).GetProperties())
            if (property.PropertyType == typeof(long))
                property.SetValue(offer, ++number);
            else if (property.GetValue(offer) == null)
                property.SetValue(offer, property.Name + version);
        // This replaces the looped value with the SHA-256 of the version text in hex. The payload
        // written next contains only the version, in UTF-8 without a byte order mark, so an
        // untouched download passes the hash check.
        offer.LtCompleteDllHash = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(version))).Replace("-", "");
        File.WriteAllText(Path.Combine(_service, offer.LtCompleteDllUrl), version);
        _offers.Add(offer);
        // updates.xml is rewritten with every offer made so far, so a later Offer adds to the
        // earlier ones instead of replacing them.
        using (var stream = File.Create(Path.Combine(_service, "updates.xml")))
            new XmlSerializer(_offers.GetType()).Serialize(stream, _offers);
        return offer;
    }

    private Task<Lt.GetAvailableUpdateResult> GetUpdateInfo() => _host.GetUpdateInfo(DateTime.Now, false, new Collection<string>(), false);

    /// <summary>
    /// downloadExe is false, so the payload fetched is the one named by LtCompleteDllUrl.
    /// </summary>
    private Task<Lt.UpdateDownloadResult> Download() => _host.DownloadLastUpdate(_downloads, DateTime.Now, false, new Collection<string>(), false);

    /// <summary>
    /// No forced update, no step logging, and reload after installing.
    /// </summary>
    private async Task<ExceptionType> Execute() => (await _host.ExecuteUpdate(false, false, true)).ExceptionType;

    [Fact]
    public void InitLetsTradeUpdaterNamesTheAlphaProductOnlyWithTheFlag()
    {
        _host.EnableLogging(true);
        _host.InitLetsTradeUpdater();
        var log = File.ReadAllText(Path.Combine(_ltPath, "LTLoaderLog.log"));
        Assert.Contains("Updater initialised", log);
        Assert.DoesNotContain("Alpha", log);

        var example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe");
        // The example's second argument is its log folder, so the child writes its log into the
        // downloads folder. CommandArguments scans the whole command line, so the flag can follow
        // the paths. The child inherits LT_UPDATE_SERVICE.
        var arguments = $"\"{example}\" \"{_ltPath}\" \"{_downloads}\" \"{_downloads}\" {CommandArgumentsConsts.LtUpdateAlpha}";
        Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false }).WaitForExit();
        Assert.Contains("Alpha", File.ReadAllText(Path.Combine(_downloads, "LTLoaderLog.log")));
    }

    [Fact]
    public async Task GetUpdateInfoMapsTheNewestReleasedOffer()
    {
        // No Offer has run yet, so there is no updates.xml and the service counts as unreachable.
        Assert.Equal(ExceptionType.CouldNotAccessUpdateServer, (await GetUpdateInfo()).ExceptionType);
        var released = Offer("5.1.0", 1);
        // Released tomorrow, which is after DateTime.Now, so the older 5.1.0 is the offer
        // expected.
        Offer("5.2.0", -1);

        var info = await GetUpdateInfo();
        Assert.Equal((ExceptionType.None, true), (info.ExceptionType, info.UpdateAvailable));
        // Every UpdateInf property must carry the offer's value of the same name, so the mapping
        // may skip no field.
        foreach (var property in typeof(Lt.UpdateInf).GetProperties())
            Assert.Equal(typeof(UpdateInformation).GetProperty(property.Name).GetValue(released), property.GetValue(info.UpdateInfos));
    }

    [Fact]
    public async Task DownloadLastUpdateReportsProgressAndRefusesAChangedOffer()
    {
        Offer("5.1.0", -1);
        await GetUpdateInfo();
        // 5.1.0 is not yet released, so there is nothing to fetch.
        Assert.Equal(ExceptionType.NoUpdateAvailable, (await Download()).ExceptionType);
        var offer = Offer("5.0.1", 1);
        // The last check, made before 5.0.1 existed, found nothing. The offer now differs from it,
        // so the download is refused until the check is repeated.
        Assert.Equal(ExceptionType.NewerUpdateAvailable, (await Download()).ExceptionType);

        var progress = new List<DownloadUpdateEventArgs>();
        _host.DownloadUpdate += (sender, e) => progress.Add(e);
        await GetUpdateInfo();
        var download = await Download();
        Assert.Equal((ExceptionType.None, false, "5.0.1"), (download.ExceptionType, download.FileAlreadyExisting, download.UpdateInfo.Version));
        Assert.Equal("5.0.1", File.ReadAllText(Path.Combine(_downloads, offer.LtCompleteDllUrl)));
        var last = progress.Last();
        // The payload is the five bytes of 5.0.1, read in one 4096-byte chunk. The single Download
        // event therefore reports 5 of 5 bytes, and 5 * 100 / 5 gives 100 percent.
        Assert.Equal((DownloadUpdateState.Download, 100, 5L), (last.State, last.ProgressPercentage, last.BytesRecieved));

        // The file is already there with a matching hash, so it is not copied again and only
        // Verify is reported.
        Assert.True((await Download()).FileAlreadyExisting);
        Assert.Equal(DownloadUpdateState.Verify, progress.Last().State);
    }

    [Fact]
    public async Task ExecuteUpdateInstallsOnlyAnIntactDownload()
    {
        var offer = Offer("5.1.0", 1);
        var unloaded = 0;
        var steps = new List<ExecuteUpdateEventArgs>();
        _host.AppDomainUnloaded += (sender, e) => unloaded++;
        _host.ExecuteUpdateCallback += (sender, e) => steps.Add(e);
        _host.Load();
        // Nothing has been downloaded yet, so execute fails before it touches LetsTrade.
        Assert.Equal(ExceptionType.DownloadFailed, await Execute());
        await GetUpdateInfo();
        // Appending text breaks the file's hash, and the failed install must leave no version.txt
        // behind.
        File.AppendAllText((await Download()).Path, "altered");
        Assert.Equal(ExceptionType.FileIntegrityViolation, await Execute());
        Assert.False(File.Exists(Path.Combine(_ltPath, "version.txt")));

        // The altered file no longer matches its hash, so it is fetched again and becomes the
        // host's latest download.
        await Download();
        Assert.Equal(ExceptionType.None, await Execute());
        Assert.Equal("5.1.0", File.ReadAllText(Path.Combine(_ltPath, offer.LtCompleteDllUrl)));
        Assert.Equal("5.1.0", File.ReadAllText(Path.Combine(_ltPath, "version.txt")));
        // LetsTrade was loaded, so the install unloaded it once and then reloaded it, because
        // reload was requested.
        Assert.Equal((1, true), (unloaded, _host.LetsTradeLoaded));
        // The last step is the final one, 4 of 4. It carries a fresh check, which finds nothing
        // newer than the version just installed.
        Assert.Equal(steps.Last().ProgressMaxValue, steps.Last().ProgressCurrentValue);
        Assert.False(steps.Last().UpdatedUpdateInfo.UpdateAvailable);
        Assert.False((await GetUpdateInfo()).UpdateAvailable);
        _host.Dispose();
    }
}
