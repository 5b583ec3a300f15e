using System;

using Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types.Update;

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
    /// An update of the LetsTrade component as the update service offers it.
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
