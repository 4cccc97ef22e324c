/*
 * Prints the usage text for the command-line keywords. The keywords listed are the strings Command
 * matches exactly and case-sensitively, so this text has to stay in step with Command. exit, quit
 * and settings are interactive commands handled by MainMenu, while the others drive a backup or
 * restore job.
 */
using System;
using DRARILIA.HelperLib;
using System.Reflection;
namespace DRARILIA.BackupManagerConsole.Menu
{
    internal class HelperMenu : BaseMenu
    {
        #region .ctor
        public HelperMenu(ILogger logger)
            : base(logger)
        { }
        #endregion

        #region methods
        internal override void Run()
        {
            Helper.DisplaySeperator();
            Console.WriteLine("Requested help...");
            Helper.DisplaySeperator();

            Console.WriteLine("Use exit or quit to end the program.");
            Console.WriteLine("Type settings to access settings menu.");

            Helper.DisplaySeperator();
            Console.WriteLine();

            // ManifestModule.Name is the file name of the running module, so the usage line shows
            // the name to type.
            Console.WriteLine(string.Format("{0} backup/restore [silent | /q] [select] [encrypt] [/quit]", Assembly.GetExecutingAssembly().ManifestModule.Name));

            Helper.DisplaySeperator();

            Console.WriteLine("backup      :   Use to create backup. Copy specified files automatically to destination.");
            Console.WriteLine("restore     :   Use to restore a backup. If only restore is specified, all specified files from the last backup will be restored.");
            Console.WriteLine("select      :   Optional. Use to display a select screen, so the user can choose which files to backup/restore. If restoring, the user can also choose from which backup to restore.");
            // silent and /q both map to Command.Silent, which BackupMenu checks before select.
            Console.WriteLine("silent      :   Optional. Will not display any warnings/errors at all. If restoring a file does not work (because it's origin is unknown, it will be skipped). Will override select keyword.");
            Console.WriteLine("/q          :   Optional. Same as silent.");
            Console.WriteLine("encrypt     :   Optional. Only valid if backing up. Forces encryption for all files, using the default password/salt and iteration counter. If some are missing, the user will be asked, unless silent is active. In this case, password and salt will be \"\" (empty) and iteration counter will be 1.");
            Console.WriteLine("/quit       :   Optional. Only valid if backing up/restoring. Will close the program after backup/restore process.");
            Console.WriteLine("/nojunction :   Optional. If passed in, junction points will not be zipped with the project (when zipping a junction point, its actual target will be zipped, so if you have a junction to C:\\Windows in your directory to ip, that would actually put the entire Windows directory + content into your zip file).");
            Console.WriteLine();
        }
        #endregion
    }
}
