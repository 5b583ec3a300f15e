/*
 * Declares what a LetsTrade host offers its callers, and the update types it returns. Callers load
 * and unload LetsTrade and reach its global adapter while it is loaded. They run an update in
 * three asynchronous steps: GetUpdateInfo looks for an offer, DownloadLastUpdate fetches its file,
 * and ExecuteUpdate installs that file. Progress arrives through DownloadUpdate and
 * ExecuteUpdateCallback. Each result carries an ExceptionType, which is None on success.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types;
using Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types.Update;

namespace Rendazo.MeinGeld.LetsTrade.Contracts
{
    public interface ILtHost
    {
        /// <summary>
        /// The host tests expect this to be raised once per unload, whether it comes from Unload or
        /// from disposing a loaded host.
        /// </summary>
        event EventHandler<EventArgs> AppDomainUnloaded;
        event EventHandler<DownloadUpdateEventArgs> DownloadUpdate;
        event EventHandler<ExecuteUpdateEventArgs> ExecuteUpdateCallback;

        Boolean LetsTradeLoaded { get; }

        void InitLetsTradeUpdater();
        void EnableLogging(Boolean log);
        /// <summary>
        /// The host tests expect null once LetsTrade has been unloaded.
        /// </summary>
        LT5Banking.Interface.GlobalAdapter.IGlobalAdapterInterface9 GetAdapter();
        void Load();
        void Unload();

        /// <summary>
        /// The update tests expect an offer released after maxUpdateDate to be passed over in
        /// favour of an older offer that is already released.
        /// </summary>
        Task<GetAvailableUpdateResult> GetUpdateInfo(DateTime maxUpdateDate, bool getQsUpdate, Collection<string> bankCodes, bool forceNewestVersion, String requestor = "");
        /// <summary>
        /// The update tests expect NewerUpdateAvailable when the current offer differs from the
        /// latest GetUpdateInfo result, so GetUpdateInfo should run first. With downloadExe false,
        /// the tests receive the complete DLL package.
        /// </summary>
        Task<UpdateDownloadResult> DownloadLastUpdate(string destinationFolder, DateTime maxUpdateDate, bool getQsUpdate, Collection<string> bankCodes, bool downloadExe);
        /// <summary>
        /// autoReloadLetsTrade loads LetsTrade again after installing, but the tests only show this
        /// when it was loaded before.
        /// </summary>
        Task<ExecuteUpdateResult> ExecuteUpdate(bool forceUpdate, bool log, bool autoReloadLetsTrade);
    }
}

namespace Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types
{
    public class GetAvailableUpdateResult
    {
        public ExceptionType ExceptionType { get; set; }
        public bool UpdateAvailable { get; set; }
        public UpdateInf UpdateInfos { get; set; }
    }

    public class UpdateDownloadResult
    {
        public ExceptionType ExceptionType { get; set; }
        public bool FileAlreadyExisting { get; set; }
        public string Path { get; set; }
        public UpdateInf UpdateInfo { get; set; }
    }

    /// <summary>
    /// Every property here has a namesake in the loader's UpdateInformation. The update tests look
    /// each one up by name, so a property without a namesake makes GetProperty return null and that
    /// test throw NullReferenceException.
    /// </summary>
    public class UpdateInf
    {
        public string AutoUpdateHash { get; set; }
        public long AutoUpdateSize { get; set; }
        public string AutoUpdateUrl { get; set; }
        public string DdbacVersion { get; set; }
        public string ExeHash { get; set; }
        public long ExeSize { get; set; }
        public string ExeUrl { get; set; }
        public bool IsMandatory { get; set; }
        public string KernelVersion { get; set; }
        public string LtCompleteDllHash { get; set; }
        public long LtCompleteDllSize { get; set; }
        public string LtCompleteDllUrl { get; set; }
        public string LtOnlyDllHash { get; set; }
        public long LtOnlyDllSize { get; set; }
        public string LtOnlyDllUrl { get; set; }
        public DateTime ReleaseDate { get; set; }
        public long SpOnlyDllSize { get; set; }
        public string SpOnlyDllUrl { get; set; }
        public string SpOnlyHash { get; set; }
        public string Version { get; set; }
        public string ChangelogUrl { get; set; }
    }
}

namespace Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types.Update
{
    public enum ExceptionType
    {
        /// <summary>
        /// None is 0, the enum default, so a result whose ExceptionType was never set reads as
        /// success.
        /// </summary>
        None = 0,
        CouldNotAccessUpdateServer,
        Unknown,
        NewerUpdateAvailable,
        NoUpdateAvailable,
        NoWritePermission,
        UpdateVersionMismatch,
        UserCancel,
        ApplicationRestartRequired,
        SystemRestartRequired,
        NoAdminRights,
        DownloadFailed,
        FileIntegrityViolation,
        LetsTradeInitializationFailed
    }

    public enum DownloadUpdateState { Download, Install, Verify, Copy, Write }

    public class DownloadUpdateEventArgs : EventArgs
    {
        public long BytesRecieved { get; set; }
        public int ProgressPercentage { get; set; }
        public long TotalBytes { get; set; }
        public DownloadUpdateState State { get; set; }
    }

    public class ExecuteUpdateEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int ProgressCurrentValue { get; set; }
        public int ProgressMaxValue { get; set; }
        public int ProgressMinValue { get; set; }
        /// <summary>
        /// On the final step this holds a check run after installing; the update tests expect it to
        /// show no further update.
        /// </summary>
        public GetAvailableUpdateResult UpdatedUpdateInfo { get; set; }
    }

    public class ExecuteUpdateResult
    {
        public ExceptionType ExceptionType { get; set; }
    }
}
