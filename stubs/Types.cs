// Stand-in for the LetsTrade loader: not the real component. Its updater's types.
using System;
using System.Collections.Generic;

using LetsTradeLoader.Enum;
using LetsTradeLoader.Results;

namespace LetsTradeLoader.Requests
{
    public class GetAvailableUpdateAsyncRequest
    {
        public DateTime MaxUpdateDate { get; set; }
        public bool GetQsUpdate { get; set; }
        public bool ForceNewestVersion { get; set; }
        public string ClientVersion { get; set; }
        public List<string> BankCodes { get; } = new List<string>();
    }

    public class DownloadUpdateAsyncRequest
    {
        public DateTime MaxUpdateDate { get; set; }
        public bool GetQsUpdate { get; set; }
        public string DestinationFolder { get; set; }
        public GetAvailableUpdateResult LastRecievedUpdateInfo { get; set; }
        public bool DownloadExe { get; set; }
        public bool ForceNewestVersion { get; set; }
        public List<string> BankCodes { get; } = new List<string>();
    }

    public class ExecuteUpdateAsyncRequest
    {
        public UpdateDownloadResult DownloadResult { get; set; }
        public bool ForceUpdate { get; set; }
        public bool Log { get; set; }
        public bool AutoReloadLetsTrade { get; set; }
    }
}

namespace LetsTradeLoader.Results
{
    public class GetAvailableUpdateResult
    {
        public bool UpdateAvailable { get; set; }
        public UpdateInformation UpdateInfo { get; set; }
    }

    public class UpdateDownloadResult
    {
        public bool FileAlreadyExisting { get; set; }
        public string Path { get; set; }
        public UpdateInformation UpdateInfo { get; set; }
    }

    public class UpdateInformation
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

namespace LetsTradeLoader.CallbackArgs
{
    public class LetsTradeUnloadedArgs
    {
    }

    public class DownloadUpdateArguments
    {
        public DownloadUpdateState State { get; set; }
        public long BytesRecieved { get; set; }
        public int ProgressPercentage { get; set; }
        public long TotalBytes { get; set; }
    }

    public class ExecuteUpdateArguments
    {
        public string Message { get; set; }
        public int ProgressCurrentValue { get; set; }
        public int ProgressMaxValue { get; set; }
        public int ProgressMinValue { get; set; }
        public GetAvailableUpdateResult UpdatedUpdateInfo { get; set; }
    }
}

namespace LetsTradeLoader.Enum
{
    public enum DownloadUpdateState { Download, Install, Verify, Copy, Write }
}

namespace LetsTradeLoader.Exceptions
{
    public class UpdateServiceNotReachableException : Exception { }
    public class NewerUpdateAvailableException : Exception { }
    public class NoUpdateAvailableException : Exception { }
    public class UpdateFolderWritePermissionException : Exception { }
    public class UpdateVersionMismatchException : Exception { }
    public class UpdateUserCancelException : Exception { }
    public class UpdateApplicationRestartRequiredException : Exception { }
    public class UpdateSystemRestartRequiredException : Exception { }
    public class UpdateNoAdminRightsException : Exception { }
    public class UpdateDownloadFailedException : Exception { }
    public class FileIntegrityException : Exception { }
    public class LetsTradeInitializeException : Exception { }
}
