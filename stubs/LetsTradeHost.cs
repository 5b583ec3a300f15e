// Stand-in for the LetsTrade loader: not the real component (see README).
using System;
using System.Collections.Generic;
using System.IO;

using LetsTradeLoader.CallbackArgs;
using LetsTradeLoader.Exceptions;
using LT5Banking.Interface.GlobalAdapter;
using Rendazo.LT5Logging.Enum;

namespace LetsTradeLoader
{
    public class LetsTradeHost : IDisposable
    {
        public LetsTradeHost(string clientId, Guid? userId)
        {
            LetsTradeUpdater = new LetsTradeUpdater(this);
        }

        internal string LtPath { get; private set; }

        public LoaderCallbacks LoaderCallbacks { get; } = new LoaderCallbacks();
        public Logging Logging { get; } = new Logging();
        public LetsTradeUpdater LetsTradeUpdater { get; }
        public bool LetsTradeLoaded { get; private set; }
        public IGlobalAdapterInterface9 GlobalAdapter { get; private set; }

        public void Init(string ltPath) => LtPath = ltPath;

        public void Load()
        {
            if (!Directory.Exists(LtPath))
                throw new LetsTradeInitializeException();
            LetsTradeLoaded = true;
            GlobalAdapter = new StandInAdapter();
            Logging.Write($"LetsTrade loaded from {LtPath}");
        }

        public void Unload()
        {
            LetsTradeLoaded = false;
            GlobalAdapter = null;
            Logging.Write("LetsTrade unloaded");
            LoaderCallbacks.LetsTradeUnloadedCallback?.Invoke(new LetsTradeUnloadedArgs());
        }

        public void Dispose()
        {
            if (LetsTradeLoaded)
                Unload();
        }

        private sealed class StandInAdapter : IGlobalAdapterInterface9
        {
        }
    }

    public class LoaderCallbacks
    {
        public Action<LetsTradeUnloadedArgs> LetsTradeUnloadedCallback;
    }

    public class Logging
    {
        private readonly List<string> _files = new List<string>();

        public void AddFileLogger(string path, LogLevel logLevel, string version, string ltPath)
        {
            lock (_files)
            {
                _files.Add(path);
                Append(path, $"Log of LetsTrade loader, client version {version}, LetsTrade at {ltPath}");
            }
        }

        public void RemoveAllLoggers()
        {
            lock (_files)
                _files.Clear();
        }

        internal void Write(string message)
        {
            lock (_files)
                foreach (var file in _files)
                    Append(file, message);
        }

        private static void Append(string file, string message) => File.AppendAllText(file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
    }
}

namespace Rendazo.LT5Logging.Enum
{
    public enum LogLevel
    {
        LOGLEVEL_DEBUG
    }
}

namespace LT5Banking.Interface.GlobalAdapter
{
    public interface IGlobalAdapterInterface9
    {
    }
}
