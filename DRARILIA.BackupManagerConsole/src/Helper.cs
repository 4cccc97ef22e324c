/*
 * Console helpers shared by the menus. Init stores the logger that LogHelper later writes to
 * alongside the console, so Init must run before any LogHelper call. GetNewSecretString reads one
 * line of text with the typed characters hidden.
 */
using System;
using DRARILIA.HelperLib;
namespace DRARILIA.BackupManagerConsole
{
    internal class Helper
    {
        #region variables

        private static ILogger logger;

        #endregion
        #region methods

        internal static void Init(ILogger Logger)
        {
            logger = Logger;
        }

        internal static void DisplaySeperator()
        {
            Console.WriteLine("--  --  --  --  --  --  --  --  --  --  --  --  --");
        }

        internal static void LogHelper(LogLevel level, string message)
        {
            Console.WriteLine(message);
            logger.AddToLog(level, message);
        }

        internal static string GetNewSecretString()
        {
            string result = string.Empty;
            // The foreground colour is saved and then set to the background colour, so typed
            // characters do not show; it is restored before returning.
            ConsoleColor bColor = Console.ForegroundColor;
            Console.ForegroundColor = Console.BackgroundColor;
            char ch;
            do
            {
                int read = Console.Read();
                ch = read == -1 ? '\n' : (char)read; // end of input ends the entry as Enter does
                // '!' cancels the entry and returns null, and Tab deletes the last character, e.g.
                // typing "ab", Tab, "c" yields "ac".
                if (ch == '!')
                {
                    result = null;
                    break;
                }
                else
                    if (ch == '\t')
                    {
                        if (result.Length > 0)
                            result = result.Substring(0, result.Length - 1);
                    }
                    else
                        if (ch != '\r' && ch != '\n')
                            result += ch;
            } while (ch != '\r' && ch != '\n');
            // Reading stops at '\r' and leaves the '\n' of a Windows line break in the buffer;
            // ReadLine drains it so the next prompt does not read an empty line.
            if (ch != '\n') Console.ReadLine();
            Console.ForegroundColor = bColor;
            return result;
        }

        #endregion
    }
}
