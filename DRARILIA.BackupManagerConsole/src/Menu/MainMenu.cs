/*
 * Drives the interactive loop. Each pass prints the name and version, then handles one batch of
 * keywords. Startup arguments are run first. After that, each typed line is split into
 * Program.arguments and dispatched to help, quit, settings or a backup/restore job.
 * Program.arguments is shared state that Command reads, so it is reset after every pass.
 */
using System;
using DRARILIA.HelperLib;
using System.Reflection;
namespace DRARILIA.BackupManagerConsole.Menu
{
    internal class MainMenu : BaseMenu
    {
        #region variables

        /// <summary>
        /// Static: once set, the loop ends, and Run on any later MainMenu returns at once.
        /// </summary>
        private static bool programStopped = false;

        #endregion

        #region .ctor
        public MainMenu(ILogger logger) : base(logger)
        { }
        #endregion

        #region methods

        internal override void Run()
        {
            while (!programStopped)
            {
                Console.WriteLine(string.Format("{0} v{1}", Assembly.GetExecutingAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Version.ToString(4)));

                // Startup arguments are handled on the first pass without waiting for input. They
                // are then cleared and the loop continues, so the program turns interactive unless
                // /quit stopped it.
                if (Program.arguments == null || Program.arguments.Length == 0)
                {
                    Console.WriteLine();
                    Console.WriteLine("Type /? or /help for help.");
                    Console.WriteLine("Type 'settings' to set values such as password, salt, iteration counter, ...");
                }
                else
                {
                    DoJob();
                    Program.arguments = null;
                    continue;
                }

                Helper.DisplaySeperator();

                string tmp = Console.ReadLine();
                if (tmp == null)
                {
                    // End of input: nothing more can be typed.
                    programStopped = true;
                    continue;
                }
                if (!string.IsNullOrEmpty(tmp))
                {
                    // Splits on single spaces, e.g. "backup select" gives ["backup","select"]; a
                    // double space yields an empty entry that matches no keyword.
                    if (tmp.Contains(" "))
                        Program.arguments = tmp.Split(' ');
                    else
                        Program.arguments = new string[] { tmp };
                }
                else
                {
                    // An empty line gives an empty array, which falls through to DoJob and logs
                    // "Nothing specified".
                    Program.arguments = new string[0];
                }

                // Help is tested first, so "/? backup" shows help and runs no job.
                if (Command.Help())
                {
                    HelperMenu helpMenu = new HelperMenu(logger);
                    helpMenu.Run();
                }
                else
                    if (Command.Quit())
                    {
                        programStopped = true;
                    }
                    else
                        if (Command.Settings())
                        {
                            SettingsMenu settingsMenu = new SettingsMenu(logger);
                            settingsMenu.Run();
                            Helper.DisplaySeperator();
                        }
                        else
                        {
                            DoJob();
                        }

                Program.arguments = null;
            }
        }

        private void DoJob()
        {
            bool script_success = false;
            if (Program.arguments != null && Program.arguments.Length > 0)
            {
                BackupMenu backupMenu = new BackupMenu(logger);
                backupMenu.Run();
                if (backupMenu.SUCCESS)
                    script_success = true;
            }
            else
            {
                Helper.LogHelper(LogLevel.ERROR, "Nothing specified, cannot proceed.");
            }

            // /quit stops the program after the job whether it succeeded or not; the help hint is
            // shown only when staying after a failure.
            if (Command.Exit())
            {
                programStopped = true;
            }
            else
                if (!script_success)
                {
                    Console.WriteLine("Type /? or /help for help.");
                    Helper.DisplaySeperator();
                }
        }

        #endregion

    }
}
