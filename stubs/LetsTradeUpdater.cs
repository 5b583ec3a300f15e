// Stand-in for the LetsTrade loader: not the real component. Its updater.
using System;
using System.Threading.Tasks;

using LetsTradeLoader.CallbackArgs;
using LetsTradeLoader.Requests;
using LetsTradeLoader.Results;

namespace LetsTradeLoader
{
    public class LetsTradeUpdater
    {
        private readonly LetsTradeHost _host;

        internal LetsTradeUpdater(LetsTradeHost host)
        {
            _host = host;
        }

        public UpdateCallbacks UpdateCallbacks { get; } = new UpdateCallbacks();

        public void InitLetsTradeUpdater(string product, string key, string clientVersion) => throw new NotImplementedException();
        public Task<GetAvailableUpdateResult> GetAvailableUpdateAsync(GetAvailableUpdateAsyncRequest request) => throw new NotImplementedException();
        public Task<UpdateDownloadResult> DownloadUpdateAsync(DownloadUpdateAsyncRequest request) => throw new NotImplementedException();
        public Task ExecuteUpdateAsync(ExecuteUpdateAsyncRequest request) => throw new NotImplementedException();
    }

    public class UpdateCallbacks
    {
        public Action<DownloadUpdateArguments> DownloadUpdateCallback { get; set; }
        public Action<ExecuteUpdateArguments> ExecuteUpdateCallback { get; set; }
    }
}
