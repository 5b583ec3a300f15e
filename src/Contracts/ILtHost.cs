using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types;
using Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types.Update;

namespace Rendazo.MeinGeld.LetsTrade.Contracts
{
    /// <summary>
    /// The host of the LetsTrade banking component, as the program sees it.
    /// </summary>
    public interface ILtHost
    {
        event EventHandler<EventArgs> AppDomainUnloaded;
        event EventHandler<DownloadUpdateEventArgs> DownloadUpdate;
        event EventHandler<ExecuteUpdateEventArgs> ExecuteUpdateCallback;

        Boolean LetsTradeLoaded { get; }

        void InitLetsTradeUpdater();
        void EnableLogging(Boolean log);
        LT5Banking.Interface.GlobalAdapter.IGlobalAdapterInterface9 GetAdapter();
        void Load();
        void Unload();

        Task<GetAvailableUpdateResult> GetUpdateInfo(DateTime maxUpdateDate, bool getQsUpdate, Collection<string> bankCodes, bool forceNewestVersion, String requestor = "");
        Task<UpdateDownloadResult> DownloadLastUpdate(string destinationFolder, DateTime maxUpdateDate, bool getQsUpdate, Collection<string> bankCodes, bool downloadExe);
        Task<ExecuteUpdateResult> ExecuteUpdate(bool forceUpdate, bool log, bool autoReloadLetsTrade);
    }
}
