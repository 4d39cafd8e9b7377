/*
 * Decides whether the program runs as a per-machine install by checking whether the executing
 * assembly's path starts with a Program Files folder. From that answer it picks the shared or the
 * per-user application data folder.
 */
using System;

namespace PostureCheck
{
    class ExecutionContext
    {
        /// <summary>
        /// Cached assembly path, filled by the property on its first read.
        /// </summary>
        private static string assemblyLocation = string.Empty;
        private static string AssemblyLocation
        {
            get
            {
                if (string.IsNullOrWhiteSpace(assemblyLocation))
                {
                    assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                }
                return assemblyLocation;
            }
        }

        internal static bool IsPerMachine
        {
            get { return IsPerMachineInstall(AssemblyLocation); }
        }

        private static bool IsPerMachineInstall(string assemblyLocation)
        {
            // Case-insensitive prefix match against both Program Files folders, so C:\Program
            // Files\App\x.exe counts as per-machine while a path under the user profile does not.
            return (assemblyLocation.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.InvariantCultureIgnoreCase)
                    || assemblyLocation.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.InvariantCultureIgnoreCase));
        }

        internal static Environment.SpecialFolder ExecutionFolderPath
        {
            get { return IsPerMachine ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData; }
        }

    }
}
