/*
 * Entry point and keyword parser. Main creates the file logger, hands it to Helper, loads Settings
 * and stores the startup arguments in the shared arguments field before running MainMenu. The
 * logger is closed when MainMenu returns. Command answers each keyword question by scanning that
 * field, which MainMenu replaces with every typed line.
 */
using System;
using DRARILIA.BackupManagerCore;
using DRARILIA.BackupManagerConsole.Menu;
using DRARILIA.BackupManagerCore.Configuration;
using DRARILIA.HelperLib;

namespace DRARILIA.BackupManagerConsole
{
    internal class Program
    {
        #region variables
        
        static ILogger logger;
        /// <summary>
        /// Shared between Main, MainMenu and Command; null or empty means no keywords.
        /// </summary>
        internal static string[] arguments;

        #endregion

        #region methods

        /// <summary>
        /// The STA thread model is required for the Windows Forms dialogs the settings menu opens.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            logger = new Logger(System.Reflection.Assembly.GetExecutingAssembly(), Logger.LoggerType.File, false);
            // Must come before any Helper.LogHelper call, which writes through the stored logger.
            Helper.Init(logger);
            Settings.Load(logger);
            arguments = args;
            MainMenu menu = new MainMenu(logger);
            menu.Run();
            logger.CloseLog();
        }

        #endregion
    }


    internal class Command
    {
        #region private statics and helper methods

        static bool CMD(string cmd)
        {
            // Each argument must equal the keyword exactly, with ordinal, case-sensitive
            // comparison: "Backup" or "backup," does not match "backup". Null or empty arguments
            // give false.
            if (string.IsNullOrEmpty(cmd) || Program.arguments == null || Program.arguments.Length == 0)
                return false;
            for (int i = 0; i < Program.arguments.Length; i++)
            {
                if (cmd.Equals(Program.arguments[i]))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region public statics

        public static bool Help()
        {
            return CMD("/?") || CMD("/help");
        }

        public static bool Backup()
        {
            return CMD("backup");
        }

        public static bool Restore()
        {
            return CMD("restore");
        }

        public static bool Select()
        {
            return CMD("select");
        }

        public static bool Silent()
        {
            return CMD("silent") || CMD("/q");
        }
        
        public static bool Encrypt()
        {
            return CMD("encrypt");
        }

        public static bool Quit()
        {
            return CMD("exit") || CMD("quit");
        }

        public static bool Settings()
        {
            return CMD("settings");
        }

        /// <summary>
        /// Matches the /quit switch that ends the program after a job. It is distinct from Quit,
        /// which matches the typed exit or quit commands.
        /// </summary>
        internal static bool Exit()
        {
            return CMD("/quit");
        }

        internal static bool IgnoreJunctions()
        {
            return CMD("/nojunction");
        }

        #endregion
    }
}
