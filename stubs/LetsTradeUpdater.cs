// Stand-in for the LetsTrade loader: not the real component. Its updater (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;

using LetsTradeLoader.CallbackArgs;
using LetsTradeLoader.Enum;
using LetsTradeLoader.Exceptions;
using LetsTradeLoader.Requests;
using LetsTradeLoader.Results;

namespace LetsTradeLoader
{
    public class LetsTradeUpdater
    {
        private const int ChunkSize = 4096;
        private const int ExecuteSteps = 4;

        private readonly LetsTradeHost _host;
        private string _product;

        internal LetsTradeUpdater(LetsTradeHost host)
        {
            _host = host;
        }

        public UpdateCallbacks UpdateCallbacks { get; } = new UpdateCallbacks();

        public void InitLetsTradeUpdater(string product, string key, string clientVersion)
        {
            _product = product;
            _host.Logging.Write($"Updater initialised for {product}, client version {clientVersion}");
        }

        public Task<GetAvailableUpdateResult> GetAvailableUpdateAsync(GetAvailableUpdateAsyncRequest request) => Task.Run(() => Check(request.MaxUpdateDate, request.ForceNewestVersion));

        public Task<UpdateDownloadResult> DownloadUpdateAsync(DownloadUpdateAsyncRequest request) => Task.Run(() => Download(request));

        public Task ExecuteUpdateAsync(ExecuteUpdateAsyncRequest request) => Task.Run(() => Execute(request));

        private GetAvailableUpdateResult Check(DateTime maxUpdateDate, bool forceNewestVersion)
        {
            var installed = InstalledVersion();
            var offer = ReadOffers()
                .Where(o => (installed == null || Version.Parse(o.Version) > installed) && (forceNewestVersion || o.ReleaseDate <= maxUpdateDate))
                .OrderByDescending(o => Version.Parse(o.Version))
                .FirstOrDefault();
            _host.Logging.Write($"{_product}: update check up to {maxUpdateDate:d}: {offer?.Version ?? "no update"}");
            return new GetAvailableUpdateResult { UpdateAvailable = offer != null, UpdateInfo = offer };
        }

        private UpdateDownloadResult Download(DownloadUpdateAsyncRequest request)
        {
            var offer = Check(request.MaxUpdateDate, request.ForceNewestVersion).UpdateInfo ?? throw new NoUpdateAvailableException();
            if (request.LastRecievedUpdateInfo != null && request.LastRecievedUpdateInfo.UpdateInfo?.Version != offer.Version)
                throw new NewerUpdateAvailableException();
            var url = request.DownloadExe ? offer.ExeUrl : offer.LtCompleteDllUrl;
            var result = new UpdateDownloadResult { Path = Path.Combine(request.DestinationFolder, Path.GetFileName(url)), UpdateInfo = offer };
            try
            {
                Directory.CreateDirectory(request.DestinationFolder);
                if (File.Exists(result.Path) && HashMatches(result.Path, offer))
                {
                    var length = new FileInfo(result.Path).Length;
                    ReportDownload(DownloadUpdateState.Verify, length, length);
                    result.FileAlreadyExisting = true;
                    return result;
                }
                using (var source = File.OpenRead(Path.Combine(ServiceFolder(), url)))
                using (var target = File.Create(result.Path))
                {
                    var buffer = new byte[ChunkSize];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        ReportDownload(DownloadUpdateState.Download, target.Length, source.Length);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw new UpdateFolderWritePermissionException();
            }
            _host.Logging.Write($"{_product}: downloaded {url} to {result.Path}");
            return result;
        }

        private void Execute(ExecuteUpdateAsyncRequest request)
        {
            var download = request.DownloadResult;
            if (download == null || !File.Exists(download.Path))
                throw new UpdateDownloadFailedException();
            var offer = download.UpdateInfo;
            if (!HashMatches(download.Path, offer))
                throw new FileIntegrityException();
            var installed = InstalledVersion();
            if (installed != null && Version.Parse(offer.Version) <= installed && !request.ForceUpdate)
                throw new UpdateVersionMismatchException();

            var wasLoaded = _host.LetsTradeLoaded;
            if (wasLoaded)
            {
                ReportStep(request, 1, "Unloading LetsTrade");
                _host.Unload();
            }
            ReportStep(request, 2, $"Installing version {offer.Version} into {_host.LtPath}");
            try
            {
                File.Copy(download.Path, Path.Combine(_host.LtPath, Path.GetFileName(download.Path)), true);
                File.WriteAllText(VersionFile(), offer.Version);
            }
            catch (UnauthorizedAccessException)
            {
                throw new UpdateNoAdminRightsException();
            }
            if (wasLoaded && request.AutoReloadLetsTrade)
            {
                ReportStep(request, 3, "Reloading LetsTrade");
                _host.Load();
            }
            ReportStep(request, ExecuteSteps, $"Version {offer.Version} installed", Check(DateTime.Now, false));
        }

        private void ReportDownload(DownloadUpdateState state, long bytesRecieved, long totalBytes)
        {
            var percentage = (int)(bytesRecieved * 100 / Math.Max(totalBytes, 1));
            UpdateCallbacks.DownloadUpdateCallback?.Invoke(new DownloadUpdateArguments { State = state, BytesRecieved = bytesRecieved, TotalBytes = totalBytes, ProgressPercentage = percentage });
        }

        private void ReportStep(ExecuteUpdateAsyncRequest request, int step, string message, GetAvailableUpdateResult updatedUpdateInfo = null)
        {
            if (request.Log)
                _host.Logging.Write($"{_product}: {message}");
            UpdateCallbacks.ExecuteUpdateCallback?.Invoke(new ExecuteUpdateArguments { Message = message, ProgressMaxValue = ExecuteSteps, ProgressCurrentValue = step, UpdatedUpdateInfo = updatedUpdateInfo });
        }

        private static bool HashMatches(string path, UpdateInformation offer)
        {
            var expected = Path.GetFileName(path) == Path.GetFileName(offer.ExeUrl) ? offer.ExeHash : offer.LtCompleteDllHash;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
                return string.Equals(BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", ""), expected, StringComparison.OrdinalIgnoreCase);
        }

        private static string ServiceFolder()
        {
            var folder = Environment.GetEnvironmentVariable("LT_UPDATE_SERVICE");
            if (string.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, "updates.xml")))
                throw new UpdateServiceNotReachableException();
            return folder;
        }

        private static List<UpdateInformation> ReadOffers()
        {
            using (var stream = File.OpenRead(Path.Combine(ServiceFolder(), "updates.xml")))
                return (List<UpdateInformation>)new XmlSerializer(typeof(List<UpdateInformation>)).Deserialize(stream);
        }

        private string VersionFile() => Path.Combine(_host.LtPath, "version.txt");

        private Version InstalledVersion() => File.Exists(VersionFile()) ? Version.Parse(File.ReadAllText(VersionFile()).Trim()) : null;
    }

    public class UpdateCallbacks
    {
        public Action<DownloadUpdateArguments> DownloadUpdateCallback { get; set; }
        public Action<ExecuteUpdateArguments> ExecuteUpdateCallback { get; set; }
    }
}
