/*
 * Wraps one LetsTradeLoader host behind the ILtHost interface. The constructor initializes it for
 * a path. Load and Unload switch it on and off, and a system mutex named from that path is created
 * while it is loaded. Updating is a chain of three calls that share state through fields:
 * GetUpdateInfo stores the loader's update info, DownloadLastUpdate sends that info back and
 * stores the download result, and ExecuteUpdate sends the download result and clears it on
 * success. Known loader exceptions are returned as results carrying an ExceptionType, and loader
 * progress and unload callbacks are re-raised as events of this class.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Rendazo.MeinGeld.LetsTrade.Contracts;
using Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types.Update;
using Lt = Rendazo.MeinGeld.LetsTrade.Contracts.LT5Types;
using Lt5 = LetsTradeLoader;
using Lt5Callback = LetsTradeLoader.CallbackArgs;
using Lt5Arg = LetsTradeLoader.Requests;
using Lt5Result = LetsTradeLoader.Results;
using Lt5Exceptions = LetsTradeLoader.Exceptions;

using Lt5LogLevel = Rendazo.LT5Logging.Enum;

using Rendazo.Utils.Classes;

namespace Rendazo.MeinGeld.LetsTrade.Host
{
    /// <summary>
    /// Owns one loader instance created in the constructor; the public members forward to it and
    /// translate the loader's request, result and callback types into the contract types.
    /// </summary>
    public sealed class LetsTradeHost : ILtHost, IDisposable
    {

        /// <summary>
        /// Assigned once in the constructor and never replaced, so the unload handler attached
        /// there stays attached for the object's lifetime.
        /// </summary>
        private readonly Lt5.LetsTradeHost _lt5Host;
        private readonly string _logPath;
        /// <summary>
        /// Loader folder; it initializes the loader, is passed to the file logger and is the source
        /// of the mutex name.
        /// </summary>
        private readonly string _ltPath;
        /// <summary>
        /// Set by Load and reset to null by Unload and Dispose, so either release path skips a
        /// mutex that is already gone.
        /// </summary>
        private Mutex _mutex;

        /// <summary>
        /// Last successful update query. A failed query leaves it unchanged, because the await
        /// throws before the assignment, so a later download still sends the previous info.
        /// </summary>
        private Lt5Result.GetAvailableUpdateResult _updateResult;
        /// <summary>
        /// Last successful download. ExecuteUpdate sends it and clears it only after a successful
        /// run, so after a failed run the same download is sent again on the next call.
        /// </summary>
        private Lt5Result.UpdateDownloadResult _downloadResult;

        public LetsTradeHost(string ltPath, string logPath, string clientId, Guid? userId)
        {
            _ltPath = ltPath;
            _logPath = logPath;
            _lt5Host = new Lt5.LetsTradeHost(clientId, userId);
            // The unload handler is attached only after Init returns, so an unload reported during
            // Init is not forwarded.
            _lt5Host.Init(ltPath);

            _lt5Host.LoaderCallbacks.LetsTradeUnloadedCallback += LetsTradeUnloadedCallback;
        }

        /// <summary>
        /// Re-raises the loader's unload notification as AppDomainUnloaded with this host as
        /// sender; the loader's arguments are not passed on, and nothing happens without
        /// subscribers.
        /// </summary>
        private void LetsTradeUnloadedCallback(Lt5Callback.LetsTradeUnloadedArgs args)
        {
            AppDomainUnloaded?.Invoke(this, new EventArgs());
        }

        public event EventHandler<EventArgs> AppDomainUnloaded;

        /// <summary>
        /// Picks one of two updater identities depending on whether the alpha update command
        /// argument was given; both pass the application version as a string.
        /// </summary>
        public void InitLetsTradeUpdater()
        {
            if (Rendazo.MeinGeld.Services.Base.CommandArguments.Instance.Contains(Rendazo.MeinGeld.Services.Base.CommandArgumentsConsts.LtUpdateAlpha))
            {
                _lt5Host.LetsTradeUpdater.InitLetsTradeUpdater("WISO Mein Geld Alpha", "<UPDATER_KEY_ALPHA>", Rendazo.Utils.Classes.Utils.GetVersion().ToString());
            }
            else
            {
                _lt5Host.LetsTradeUpdater.InitLetsTradeUpdater("WISO Mein Geld", "<UPDATER_KEY>", Rendazo.Utils.Classes.Utils.GetVersion().ToString());
            }
        }

        /// <summary>
        /// With true, adds a debug-level file logger writing LTLoaderLog.log in the log folder and
        /// hands it the application version and loader path; with false, asks the loader to remove
        /// its loggers.
        /// </summary>
        public void EnableLogging(Boolean log)
        {
            if (log)
            {
                String path = Path.Combine(_logPath, "LTLoaderLog.log");
                _lt5Host.Logging.AddFileLogger(path, Lt5LogLevel.LogLevel.LOGLEVEL_DEBUG, Rendazo.Utils.Classes.Utils.GetVersion().ToString(), _ltPath);
            }
            else
            {
                _lt5Host.Logging.RemoveAllLoggers();
            }
        }

        public Boolean LetsTradeLoaded => _lt5Host.LetsTradeLoaded;

        /// <summary>
        /// Returns null only if no loader exists; otherwise forwards the loader's GlobalAdapter
        /// property unchanged.
        /// </summary>
        public LT5Banking.Interface.GlobalAdapter.IGlobalAdapterInterface9 GetAdapter()
        {
            if (_lt5Host == null)
                return null;

            return _lt5Host.GlobalAdapter;
        }

        public void Load()
        {
            try
            {
                // With initiallyOwned true, .NET grants ownership only if this call creates the
                // named mutex; if another process already holds it, no error is raised. The mutex
                // therefore marks the path as in use rather than blocking a second load.
                _mutex = new Mutex(true, MutexName(_ltPath));
                _lt5Host.Load();
            }
            catch (Exception ex)
            {
                // A failure from either the mutex or the loader is logged and rethrown with its
                // original stack. If the loader fails, the mutex has already been assigned and
                // stays held until Unload or Dispose.
                DefaultLogging.Log(ex);
                throw;
            }
        }

        public void Unload()
        {
            // The mutex is released before the loader unloads. Nulling it lets a later Unload or
            // Dispose skip it.
            _mutex?.Dispose();
            _mutex = null;
            _lt5Host.Unload();
        }

        public void Dispose()
        {
            // Releases the mutex in the same way as Unload, then disposes the loader instead of
            // unloading it.
            _mutex?.Dispose();
            _mutex = null;
            _lt5Host.Dispose();
        }

        /// <summary>
        /// Queries the updater for an update no newer than maxUpdateDate for the given bank codes.
        /// requestor is sent as the client version and is empty by default.
        /// </summary>
        public async Task<Lt.GetAvailableUpdateResult> GetUpdateInfo(DateTime maxUpdateDate, bool getQsUpdate, Collection<string> bankCodes, bool forceNewestVersion, String requestor = "")
        {
            var request = new Lt5Arg.GetAvailableUpdateAsyncRequest
            {
                MaxUpdateDate = maxUpdateDate,
                GetQsUpdate = getQsUpdate,
                ForceNewestVersion = forceNewestVersion,
                ClientVersion = requestor
            };
            // The caller's bank codes are added to the request's own collection rather than
            // assigned.
            request.BankCodes.AddRange(bankCodes);

            try
            {
                // Only an unreachable service and AggregateException are turned into results; any
                // other exception propagates to the caller.
                _updateResult = await _lt5Host.LetsTradeUpdater.GetAvailableUpdateAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Lt5Exceptions.UpdateServiceNotReachableException)
            {
                return new Lt.GetAvailableUpdateResult { ExceptionType = Lt.Update.ExceptionType.CouldNotAccessUpdateServer };
            }
            catch (AggregateException)
            {
                return new Lt.GetAvailableUpdateResult { ExceptionType = Lt.Update.ExceptionType.Unknown };
            }

            // The stored field is later sent with a download request as the last received update info.
            return MapGetAvailableUpdateAsync(_updateResult);
        }

        /// <summary>
        /// Relies on an earlier successful GetUpdateInfo, whose stored result is sent as the last
        /// received update info; without one, the request carries null. Each call reassigns the
        /// loader's download callback.
        /// </summary>
        public async Task<Lt.UpdateDownloadResult> DownloadLastUpdate(string destinationFolder, DateTime maxUpdateDate, bool getQsUpdate, Collection<string> bankCodes, bool downloadExe)
        {
            _lt5Host.LetsTradeUpdater.UpdateCallbacks.DownloadUpdateCallback = OnDownloadUpdateCallback;

            var request = new Lt5Arg.DownloadUpdateAsyncRequest
            {   
                MaxUpdateDate = maxUpdateDate ,
                GetQsUpdate = getQsUpdate,
                DestinationFolder = destinationFolder,
                LastRecievedUpdateInfo = _updateResult,
                DownloadExe = downloadExe,
                ForceNewestVersion = downloadExe
            };
            request.BankCodes.AddRange(bankCodes);

            try
            {
                // Four specific loader exceptions and AggregateException become results with an
                // ExceptionType. Any other exception propagates and leaves the stored download
                // result as it was.
                _downloadResult = await _lt5Host.LetsTradeUpdater.DownloadUpdateAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Lt5Exceptions.NewerUpdateAvailableException)
            {
                return new Lt.UpdateDownloadResult { ExceptionType = Lt.Update.ExceptionType.NewerUpdateAvailable };
            }
            catch (Lt5Exceptions.NoUpdateAvailableException)
            {
                return new Lt.UpdateDownloadResult { ExceptionType = Lt.Update.ExceptionType.NoUpdateAvailable };
            }
            catch (Lt5Exceptions.UpdateServiceNotReachableException)
            {
                return new Lt.UpdateDownloadResult { ExceptionType = Lt.Update.ExceptionType.CouldNotAccessUpdateServer };
            }
            catch (Lt5Exceptions.UpdateFolderWritePermissionException)
            {
                return new Lt.UpdateDownloadResult { ExceptionType = Lt.Update.ExceptionType.NoWritePermission };
            }
            catch (AggregateException)
            {
                return new Lt.UpdateDownloadResult { ExceptionType = Lt.Update.ExceptionType.Unknown };
            }

            return MapDownloadLastUpdateResult(_downloadResult);

        }

        /// <summary>
        /// Runs the update from the stored download result, so a successful DownloadLastUpdate must
        /// come first. Each call reassigns the execute callback, and a successful run returns a
        /// result with no fields set.
        /// </summary>
        public async Task<ExecuteUpdateResult> ExecuteUpdate(bool forceUpdate,bool log, bool autoReloadLetsTrade)
        {
            _lt5Host.LetsTradeUpdater.UpdateCallbacks.ExecuteUpdateCallback = OnExecuteUpdateCallback;
            var request = new Lt5Arg.ExecuteUpdateAsyncRequest
            {
                DownloadResult = _downloadResult,
                ForceUpdate = forceUpdate,
                Log = log,
                AutoReloadLetsTrade = autoReloadLetsTrade
            };

            try
            {
                await _lt5Host.LetsTradeUpdater.ExecuteUpdateAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Lt5Exceptions.UpdateVersionMismatchException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.UpdateVersionMismatch };
            }
            catch (Lt5Exceptions.UpdateUserCancelException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.UserCancel };
            }
            catch (Lt5Exceptions.UpdateApplicationRestartRequiredException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.ApplicationRestartRequired };
            }
            catch (Lt5Exceptions.UpdateSystemRestartRequiredException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.SystemRestartRequired };
            }
            catch (Lt5Exceptions.UpdateNoAdminRightsException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.NoAdminRights };
            }
            catch (Lt5Exceptions.UpdateDownloadFailedException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.DownloadFailed };
            }
            catch (Lt5Exceptions.FileIntegrityException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.FileIntegrityViolation };
            }
            catch (Lt5Exceptions.LetsTradeInitializeException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.LetsTradeInitializationFailed };
            }
            catch (AggregateException)
            {
                return new ExecuteUpdateResult { ExceptionType = Lt.Update.ExceptionType.Unknown };
            }

            // Cleared only after success, so a second ExecuteUpdate without a new download sends a
            // null download result.
            _downloadResult = null;
            return new ExecuteUpdateResult();
        }

        public event EventHandler<DownloadUpdateEventArgs> DownloadUpdate;
        public event EventHandler<ExecuteUpdateEventArgs> ExecuteUpdateCallback;

        /// <summary>
        /// UpdateInfos is left unset when the loader returns no update info, while UpdateAvailable
        /// is always copied.
        /// </summary>
        private static Lt.GetAvailableUpdateResult MapGetAvailableUpdateAsync(Lt5Result.GetAvailableUpdateResult updateInfo)
        {
            var result = new Lt.GetAvailableUpdateResult
            {
                UpdateAvailable = updateInfo.UpdateAvailable
            };
            if (updateInfo.UpdateInfo != null)
            {
                result.UpdateInfos = MapUpdateInf(updateInfo.UpdateInfo);
            }
            return result;
        }

        /// <summary>
        /// Path and FileAlreadyExisting are copied as is; UpdateInfo is mapped only when present.
        /// </summary>
        private static Lt.UpdateDownloadResult MapDownloadLastUpdateResult(Lt5Result.UpdateDownloadResult updateDownloadResult)
        {
            var result = new Lt.UpdateDownloadResult
            {
                FileAlreadyExisting = updateDownloadResult.FileAlreadyExisting,
                Path = updateDownloadResult.Path
            };
            if (updateDownloadResult.UpdateInfo != null)
            {
                result.UpdateInfo = MapUpdateInf(updateDownloadResult.UpdateInfo);
            }
            return result;
        }

        /// <summary>
        /// Copies the loader's update information field by field into the contract type. A field
        /// added on either side has to be added here as well, or it is silently dropped.
        /// </summary>
        private static Lt.UpdateInf MapUpdateInf(Lt5Result.UpdateInformation updateInfo)
        {
            return new Lt.UpdateInf
            {
                AutoUpdateHash = updateInfo.AutoUpdateHash,
                AutoUpdateSize = updateInfo.AutoUpdateSize,
                AutoUpdateUrl = updateInfo.AutoUpdateUrl,
                DdbacVersion = updateInfo.DdbacVersion,
                ExeHash = updateInfo.ExeHash,
                ExeSize = updateInfo.ExeSize,
                ExeUrl = updateInfo.ExeUrl,
                IsMandatory = updateInfo.IsMandatory,
                KernelVersion = updateInfo.KernelVersion,
                LtCompleteDllHash = updateInfo.LtCompleteDllHash,
                LtCompleteDllSize = updateInfo.LtCompleteDllSize,
                LtCompleteDllUrl = updateInfo.LtCompleteDllUrl,
                LtOnlyDllHash = updateInfo.LtOnlyDllHash,
                LtOnlyDllSize = updateInfo.LtOnlyDllSize,
                LtOnlyDllUrl = updateInfo.LtOnlyDllUrl,
                ReleaseDate = updateInfo.ReleaseDate,
                SpOnlyDllSize = updateInfo.SpOnlyDllSize,
                SpOnlyDllUrl = updateInfo.SpOnlyDllUrl,
                SpOnlyHash = updateInfo.SpOnlyHash,
                Version = updateInfo.Version,
                ChangelogUrl = updateInfo.ChangelogUrl
            };
        }

        /// <summary>
        /// Turns loader download progress into DownloadUpdate events. It returns at once when there
        /// are no subscribers, so the state mapping, and its exception, only run when someone
        /// listens.
        /// </summary>
        private void OnDownloadUpdateCallback(Lt5Callback.DownloadUpdateArguments obj)
        {
            if (DownloadUpdate == null)
                return;

            // Each loader state maps to the contract state of the same name. A value not in this
            // list throws InvalidEnumValueException out of the callback instead of raising the
            // event.
            var state = obj.State switch
            {
                Lt5.Enum.DownloadUpdateState.Download => Lt.Update.DownloadUpdateState.Download,
                Lt5.Enum.DownloadUpdateState.Install => Lt.Update.DownloadUpdateState.Install,
                Lt5.Enum.DownloadUpdateState.Verify => Lt.Update.DownloadUpdateState.Verify,
                Lt5.Enum.DownloadUpdateState.Copy => Lt.Update.DownloadUpdateState.Copy,
                Lt5.Enum.DownloadUpdateState.Write => Lt.Update.DownloadUpdateState.Write,
                _ => throw new InvalidEnumValueException()
            };

            // Byte counts and percentage are passed through without recalculation.
            DownloadUpdate(this, new Lt.Update.DownloadUpdateEventArgs
            {
                BytesRecieved = obj.BytesRecieved,
                ProgressPercentage = obj.ProgressPercentage,
                TotalBytes = obj.TotalBytes,
                State = state
            });
        }

        /// <summary>
        /// Turns loader execution progress into ExecuteUpdateCallback events and returns early when
        /// there are no subscribers.
        /// </summary>
        private void OnExecuteUpdateCallback(Lt5Callback.ExecuteUpdateArguments obj)
        {
            if (ExecuteUpdateCallback == null)
                return;

            // Built like MapGetAvailableUpdateAsync but stays null when the loader sends no
            // updated info, so handlers must accept a null UpdatedUpdateInfo.
            Lt.GetAvailableUpdateResult updatedUpdateInfo = null;
            if (obj.UpdatedUpdateInfo != null)
            {
                updatedUpdateInfo = new Lt.GetAvailableUpdateResult
                {
                    UpdateAvailable = obj.UpdatedUpdateInfo.UpdateAvailable
                };
                if (obj.UpdatedUpdateInfo.UpdateInfo != null)
                {
                    updatedUpdateInfo.UpdateInfos = MapUpdateInf(obj.UpdatedUpdateInfo.UpdateInfo);
                }
            }

            ExecuteUpdateCallback?.Invoke(this, new ExecuteUpdateEventArgs
            {
                Message = obj.Message,
                ProgressCurrentValue = obj.ProgressCurrentValue,
                ProgressMaxValue = obj.ProgressMaxValue,
                ProgressMinValue = obj.ProgressMinValue,
                UpdatedUpdateInfo = updatedUpdateInfo
            });
        }

        /// <summary>
        /// Builds a machine-wide mutex name by replacing backslashes and colons in the path with
        /// underscores; backslash is reserved in .NET mutex names after the Global prefix. Example:
        /// C:\Lt gives C:_Lt and then C__Lt, so the name is Global\LETSTRADE_C__Lt. The same path
        /// always gives the same name, which is how two hosts on one folder meet.
        /// </summary>
        public static string MutexName(string path)
        {
            return $@"Global\LETSTRADE_{path.Replace("\\", "_").Replace(":", "_")}";
        }
    }
}
