using System;

namespace Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types.Update
{
    public enum ExceptionType
    {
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

    public enum DownloadUpdateState
    {
        Download,
        Install,
        Verify,
        Copy,
        Write
    }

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
        public GetAvailableUpdateResult UpdatedUpdateInfo { get; set; }
    }

    public class ExecuteUpdateResult
    {
        public ExceptionType ExceptionType { get; set; }
    }
}
