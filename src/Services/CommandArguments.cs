using System;
using System.Linq;

namespace Rendazo.MeinGeld.Services.Base
{
    /// <summary>The command-line arguments the process was started with.</summary>
    public sealed class CommandArguments
    {
        public static CommandArguments Instance { get; } = new CommandArguments(Environment.GetCommandLineArgs());

        private readonly string[] _arguments;

        private CommandArguments(string[] arguments)
        {
            _arguments = arguments;
        }

        public bool Contains(string argument) => _arguments.Contains(argument, StringComparer.OrdinalIgnoreCase);
    }

    public static class CommandArgumentsConsts
    {
        public const string LtUpdateAlpha = "-ltupdatealpha";
    }
}
