/*
 * Checks, ignoring case, whether the process command line contains a given argument, such as the
 * alpha-update flag.
 */
using System;
using System.Linq;

namespace Rendazo.MeinGeld.Services.Base
{
    public sealed class CommandArguments
    {
        public static CommandArguments Instance { get; } = new CommandArguments();

        public bool Contains(string argument) => Environment.GetCommandLineArgs().Contains(argument, StringComparer.OrdinalIgnoreCase);
    }

    public static class CommandArgumentsConsts
    {
        public const string LtUpdateAlpha = "-ltupdatealpha";
    }
}
