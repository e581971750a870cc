using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The program's command line: switches start with '/' or '-' (reset, quiet, host, cuda), and
    /// every other argument is a file to open.
    /// </summary>
    public class CommandLineParameters
    {
        public CommandLineParameters(IEnumerable<string> commandLine)
        {
            Files = new List<string>();
            if (commandLine == null)
                return;

            foreach (string argument in commandLine)
            {
                if (string.IsNullOrEmpty(argument))
                    continue;

                if (argument[0] != '/' && argument[0] != '-')
                {
                    Files.Add(argument);
                    continue;
                }

                switch (argument.Substring(1).ToUpperInvariant())
                {
                    case "RESET":
                        Reset = true;
                        break;
                    case "QUIET":
                        Quiet = true;
                        break;
                    case "HOST":
                        Host = true;
                        break;
                    case "CUDA":
                        Cuda = true;
                        break;
                    default:
                        Files.Add(argument);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets whether the saved window bounds are ignored.
        /// </summary>
        public bool Reset { get; private set; }

        /// <summary>
        /// Gets whether the splash screen is left out.
        /// </summary>
        public bool Quiet { get; private set; }

        /// <summary>
        /// Gets whether the compute engine runs on the host only.
        /// </summary>
        public bool Host { get; private set; }

        /// <summary>
        /// Gets whether the compute engine tries CUDA first.
        /// </summary>
        public bool Cuda { get; private set; }

        /// <summary>
        /// Gets the files to open.
        /// </summary>
        public IList<string> Files { get; private set; }
    }
}
