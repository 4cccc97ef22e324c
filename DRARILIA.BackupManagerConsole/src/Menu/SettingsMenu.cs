/*
 * Interactive editor for the shared Settings values. A numbered main menu picks an entry, each
 * case edits Settings in memory and sets changed, and only the Save entry writes them out through
 * Settings.Save. Leaving with unsaved changes asks whether to discard them; if so, Settings.Load
 * reloads the file so the in-memory values match it again. Files and destination are checked for
 * existence when entered, and password and salt are read hidden through Helper.GetNewSecretString.
 * The two default-file entries open a Windows Forms SelectScreen dialog. End of console input at
 * the main prompt leaves the loop.
 */
using System;
using System.IO;
using DRARILIA.BackupManagerCore;
using DRARILIA.BackupManagerCore.Configuration;
using DRARILIA.HelperLib;

namespace DRARILIA.BackupManagerConsole.Menu
{
    internal class SettingsMenu : BaseMenu
    {
        #region enums

        /// <summary>
        /// The user's choice minus one is cast straight to this enum, so member order must match
        /// the labels in the entries array.
        /// </summary>
        enum SettingsEntry
        {
            FilesToBackup,
            Destination,
            Encryption,
            Password,
            Salt,
            Iterations,
            DefaultForBackup,
            DefaultForRestore,
            Save,
            Exit
        }

        #endregion

        #region .ctor

        public SettingsMenu(ILogger logger)
            : base(logger)
        { }

        #endregion

        #region methods

        internal override void Run()
        {
            logger.AddToLog(LogLevel.DEBUG, "Entering settings menu..");
            bool exit = false;
            // True while Settings holds edits not yet written by Save. Only a successful save
            // clears it, and it decides whether Exit asks to discard.
            bool changed = false;

            do //main settings loop
            {
                Console.WriteLine();
                Console.WriteLine("///// .settings. \\\\\\\\\\");
                Console.WriteLine();
                Console.WriteLine("Press the number of the setting to adjust.");
                // Labels shown as choices 1 to 10; the indented ones relate to Encryption but are
                // still separate entries.
                string[] entries = new string[] 
                {
                    "Files to backup",
                    "Destination",
                    "Encryption",
                    "  -Password",
                    "  -Salt",
                    "  -Iterations",
                    "Defaults for backup",
                    "Defaults for restore",
                    "Save",
                    "Exit"
                };

                string[] enumNames = Enum.GetNames(typeof(SettingsEntry));
                // A mismatch is only logged. Choices are bounded by entries.Length, so enum
                // members beyond it cannot be picked, and extra labels match no case.
                if (enumNames.Length != entries.Length)
                {
                    logger.AddToLog(LogLevel.WARNING, "Settings entries mismatch length with enum! Some settings might not be available to the user!");
                }

                for (int i = 0; i < entries.Length; i++)
                {
                    Console.WriteLine(string.Format("{0}. {1}", i + 1, entries[i]));
                }

                string input = Console.ReadLine();
                // End of input leaves the settings menu at once, without the discard prompt, and
                // keeps unsaved edits in memory.
                if (input == null) break; // end of input
                int sel;

                if (int.TryParse(input, out sel))
                {
                    // Converts the 1-based choice to the enum value, e.g. typing 3 gives 2, which
                    // is SettingsEntry.Encryption.
                    sel--; // because 0 based

                    if (sel >= 0 && sel < entries.Length)
                    {
                        switch ((SettingsEntry)sel)
                        {
                            case SettingsEntry.FilesToBackup:
                                logger.AddToLog(LogLevel.DEBUG, "User: Select files for backup..");
                                
                                bool filesExit = false;
                                while (!filesExit) // files
                                {
                                    // Whether the list has entries decides the submenu numbering:
                                    // with files, 1 Add, 2 Remove, 3 Cancel; without files, 1 Add,
                                    // 2 Cancel.
                                    bool anySelected = false;

                                    Helper.DisplaySeperator();
                                    if (Settings.Files != null && Settings.Files.Count > 0)
                                    {
                                        anySelected = true;
                                        Console.WriteLine("{0} file(s) and folder(s) to backup", Settings.Files.Count);
                                        Helper.DisplaySeperator();
                                        for (int i = 0; i < Settings.Files.Count; i++)
                                        {
                                            Console.WriteLine("  {0}. {1}", i + 1, Settings.Files[i]);
                                        }
                                    }
                                    else
                                    {
                                        anySelected = false;
                                        Console.WriteLine("0 file(s) and folder(s) to backup.");
                                    }

                                    Helper.DisplaySeperator();

                                    Console.WriteLine("Options (press number to select):");
                                    Console.WriteLine("  1. Add");

                                    if (anySelected)
                                    {
                                        Console.WriteLine("  2. Remove");
                                        Console.WriteLine("  3. Cancel");
                                    }
                                    else
                                    {
                                        Console.WriteLine("  2. Cancel");
                                    }

                                    int filesSel;
                                    string filesInput = Console.ReadLine();
                                    // Leaves the file submenu; the main prompt then reads end of
                                    // input as well and leaves the settings menu.
                                    if (filesInput == null) break; // end of input
                                    if (int.TryParse(filesInput, out filesSel))
                                    {
                                        // Accepts 1 to 3 when files exist and 1 to 2 otherwise;
                                        // the cancel number is the top of that range.
                                        if (filesSel > 0 && filesSel < (anySelected ? 4 : 3))
                                        {
                                            if (filesSel == (anySelected ? 3 : 2))
                                            {
                                                filesExit = true;
                                            }
                                            else
                                                if (filesSel == 1) // ADD
                                                {
                                                    // Keeps asking until an empty line or end of input,
                                                    // so several batches can be added in one visit.
                                                    while (true)
                                                    {
                                                        Console.WriteLine("Enter name of file or directory to add (Optional use | to seperate multiple files/directories). Enter nothing to cancel");
                                                        string userInput = Console.ReadLine();
                                                        if (string.IsNullOrEmpty(userInput)) break;

                                                        string[] splitted;
                                                        // '|' separates several paths in one line, e.g. C:\a
                                                        // | "D:\b c" gives C:\a and D:\b c after trimming
                                                        // and quote stripping.
                                                        if (userInput.Contains("|"))
                                                            splitted = userInput.Split('|');
                                                        else
                                                            splitted = new string[] { userInput };

                                                        for (int user_entry = 0; user_entry < splitted.Length; user_entry++)
                                                        {
                                                            string currentEntry = splitted[user_entry].Trim();
                                                            // One leading and one trailing quote are removed
                                                            // independently, so quoted paths are accepted.
                                                            if (currentEntry.StartsWith("\""))
                                                                currentEntry = currentEntry.Substring(1);
                                                            if (currentEntry.EndsWith("\""))
                                                                currentEntry = currentEntry.Substring(0, currentEntry.Length - 1);

                                                            // Only paths that exist at this moment are added;
                                                            // nothing is rechecked later.
                                                            if (Directory.Exists(currentEntry) || File.Exists(currentEntry))
                                                            {
                                                                // The list is created on the first add when Settings
                                                                // has none.
                                                                if (Settings.Files == null)
                                                                    Settings.Files = new System.Collections.Generic.List<string>();

                                                                // List.Contains uses string equality, so only an
                                                                // identical string counts as already present.
                                                                if (!Settings.Files.Contains(currentEntry)) // make sure it's not already in list
                                                                {
                                                                    changed = true;
                                                                    Settings.Files.Add(currentEntry);
                                                                    Helper.LogHelper(LogLevel.DEBUG, "Added file/directory '" + currentEntry + "'");
                                                                }
                                                                else
                                                                    Helper.LogHelper(LogLevel.WARNING, string.Format("File or directory '{0}' is already in the list!", currentEntry));
                                                            }
                                                            else
                                                                Helper.LogHelper(LogLevel.WARNING, string.Format("File or directory '{0}' does not exist.", currentEntry));
                                                        }
                                                    }
                                                }
                                                else // REMOVE
                                                {
                                                    // Reached only for choice 2 while files exist, since
                                                    // every other accepted number is Add or Cancel.
                                                    while (true)
                                                    {
                                                        Console.WriteLine("Enter number of file to remove; 0 to exit.");
                                                        int removeNum;
                                                        string removeInput = Console.ReadLine();
                                                        if (removeInput == null) break; // end of input
                                                        if (int.TryParse(removeInput, out removeNum))
                                                        {
                                                            if (removeNum == 0) break;
                                                            // Numbers follow the 1-based listing shown above, so
                                                            // index removeNum - 1 is removed; after a removal
                                                            // the later entries move up by one.
                                                            if (removeNum > 0 && removeNum <= Settings.Files.Count)
                                                            {
                                                                string userInput;
                                                                do
                                                                {
                                                                    Console.WriteLine("Really remove '{0}'? Y/N", Settings.Files[removeNum - 1]);
                                                                    // Only Y or N in any case ends this prompt, and
                                                                    // other answers repeat it. End of input counts as N.
                                                                    userInput = (Console.ReadLine() ?? "N").ToUpper();
                                                                    if (userInput == "Y")
                                                                    {
                                                                        Helper.LogHelper(LogLevel.DEBUG, string.Format("User: Removed file/directory '{0}' from backup.", Settings.Files[removeNum - 1]));
                                                                        Settings.Files.RemoveAt(removeNum - 1);
                                                                        changed = true;
                                                                        break;
                                                                    }
                                                                } while (userInput != "N");
                                                            }
                                                            else
                                                            {
                                                                // Out-of-range numbers, including negatives, print
                                                                // the valid range and ask again; non-numeric input
                                                                // just repeats the prompt.
                                                                Console.WriteLine("Expected number in range [1;{0}]", Settings.Files.Count);
                                                            }
                                                        }
                                                    }
                                                }
                                        }
                                        else
                                        {
                                            Console.WriteLine("Number out of range!");
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("Please enter a number!");
                                    }
                                }
                                break;
                            case SettingsEntry.Destination:
                                logger.AddToLog(LogLevel.DEBUG, "User: Select destination");
                                // A stored destination that is not an existing directory is shown
                                // as {none}.
                                Console.WriteLine("Current destination: '{0}'", Directory.Exists(Settings.Destination) ? Settings.Destination : "{none}");

                                while (true)
                                {
                                    Console.WriteLine("Enter destination (enter nothing to cancel):");
                                    // End of input is treated like an empty line and cancels.
                                    string userInput = Console.ReadLine() ?? string.Empty;
                                    userInput = userInput.Trim();
                                    if (string.IsNullOrEmpty(userInput))
                                    {
                                        logger.AddToLog(LogLevel.DEBUG, "User: Canceled.");
                                        break;
                                    }
                                    else
                                    {
                                        if (userInput.StartsWith("\""))
                                            userInput = userInput.Substring(1);
                                        if (userInput.EndsWith("\""))
                                            userInput = userInput.Substring(0, userInput.Length - 1);

                                        // Only an existing directory is accepted. The stored value
                                        // is the trimmed, unquoted text as typed, not a full path.
                                        if (Directory.Exists(userInput))
                                        {
                                            changed = true;
                                            Settings.Destination = userInput;
                                            Helper.LogHelper(LogLevel.DEBUG, string.Format("New destination: '{0}'", Settings.Destination));
                                            break;
                                        }
                                        else
                                        {
                                            Helper.LogHelper(LogLevel.WARNING, string.Format("Directory '{0}' does not exist. Cannot use.", userInput));
                                        }
                                    }
                                }
                                break;
                            case SettingsEntry.Encryption:
                                logger.AddToLog(LogLevel.DEBUG, "User: Toggle encryption");
                                Console.WriteLine("Encryption is {0}", Settings.UseEncryption ? "on" : "off");

                                string input2;
                                do
                                {
                                    Console.WriteLine("Toggle? Y/N");
                                    // Y toggles once and leaves, N leaves the setting unchanged,
                                    // and anything else asks again; end of input counts as N.
                                    input2 = (Console.ReadLine() ?? "N").ToUpper();
                                    if (input2 == "Y")
                                    {
                                        Settings.UseEncryption = !Settings.UseEncryption;
                                        changed = true;
                                        logger.AddToLog(LogLevel.DEBUG, "User: Encryption toggled.");
                                        Console.WriteLine("Encryption now {0}!", Settings.UseEncryption ? "on" : "off");
                                        break;
                                    }
                                } while (input2 != "N");
                                break;
                            case SettingsEntry.Password:
                                logger.AddToLog(LogLevel.DEBUG, "User: New password");
                                // The stored secret is never echoed; the prompt only shows whether
                                // one exists.
                                Console.WriteLine("Current password: {0}", string.IsNullOrEmpty(Settings.Password) ? "{none}" : "********");
                                if (!Settings.UseEncryption) Console.WriteLine("Encryption is off, in order to let this setting have an effect, you need to turn encryption on.");
                                Console.WriteLine("Enter new (Nothing to cancel, enter to submit):");
                                string res = Helper.GetNewSecretString();
                                // A null result ('!' typed) and an empty one both cancel, so an
                                // existing password cannot be cleared from here.
                                if (!string.IsNullOrEmpty(res))
                                {
                                    Helper.LogHelper(LogLevel.DEBUG, "Password changed!");
                                    Settings.Password = res;
                                    changed = true;
                                }
                                else
                                    Helper.LogHelper(LogLevel.DEBUG, "User: Aborted password change.");
                                break;
                            case SettingsEntry.Salt:
                                logger.AddToLog(LogLevel.DEBUG, "User: New salt");
                                Console.WriteLine("Current salt: {0}", string.IsNullOrEmpty(Settings.Salt) ? "{none}" : "********");
                                if (!Settings.UseEncryption) Console.WriteLine("Encryption is off, in order to let this setting have an effect, you need to turn encryption on.");
                                Console.WriteLine("Enter new (Nothing to cancel, enter to submit):");
                                string res2 = Helper.GetNewSecretString();
                                // Same cancel rule as for the password: '!' or an empty entry
                                // keeps the current salt.
                                if (!string.IsNullOrEmpty(res2))
                                {
                                    Helper.LogHelper(LogLevel.DEBUG, "Salt changed.");
                                    Settings.Salt = res2;
                                    changed = true;
                                }
                                else
                                    Helper.LogHelper(LogLevel.DEBUG, "User: Aborted salt change.");
                                break;
                            case SettingsEntry.Iterations:
                                logger.AddToLog(LogLevel.DEBUG, "User: Change iterations");
                                // Values below 1 are displayed as 1.
                                Console.WriteLine("Current iteration count: {0}", Settings.Iterations < 1 ? 1 : Settings.Iterations);
                                if (!Settings.UseEncryption) Console.WriteLine("Encryption is off, in order to let this setting have an effect, you need to turn encryption on.");
                                Console.WriteLine("Enter new (Nothing to cancel, enter to submit):");
                                while (true)
                                {
                                    string input3 = Console.ReadLine();
                                    // An empty line or end of input cancels. A non-number, or a
                                    // value of 0 or less, prints a warning and waits for another
                                    // line.
                                    if (string.IsNullOrEmpty(input3))
                                    {
                                        Helper.LogHelper(LogLevel.DEBUG, "User: Aborted iterations change.");
                                        break; // cancel
                                    }

                                    int inpIterations;
                                    if (int.TryParse(input3, out inpIterations))
                                    {
                                        if (inpIterations > 0)
                                        {
                                            Settings.Iterations = inpIterations;
                                            changed = true;
                                            Helper.LogHelper(LogLevel.DEBUG, "New iteration count is " + inpIterations + "!");
                                            break;
                                        }
                                        else
                                        {
                                            Helper.LogHelper(LogLevel.WARNING, "Iteration counter must be > 0.");
                                        }
                                    }
                                    else
                                    {
                                        Helper.LogHelper(LogLevel.WARNING, "Expected integral value > 0.");
                                    }
                                }
                                break;
                            case SettingsEntry.DefaultForBackup: //saved file types for backup
                                logger.AddToLog(LogLevel.DEBUG, "User: Select default files for backup..");
                                // SelectDefaultFiles runs before ShowDialog, and GetSelectedFiles
                                // runs only after OK. Cancel leaves changed as it was.
                                SelectScreen selectFrm = new SelectScreen(logger, SelectScreen.BackupType.BACKUP);
                                selectFrm.SelectDefaultFiles();
                                if (selectFrm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    changed = true;
                                    logger.AddToLog(LogLevel.DEBUG, "User: Selected files.");
                                    selectFrm.GetSelectedFiles();
                                    Helper.LogHelper(LogLevel.DEBUG, "Default files saved!");
                                }
                                else
                                {
                                    Helper.LogHelper(LogLevel.DEBUG, "User: Canceled.");
                                }
                                // Releases the form's resources whether the dialog was confirmed
                                // or not.
                                selectFrm.Dispose();
                                break;
                            case SettingsEntry.DefaultForRestore: //saved file types for restore
                                logger.AddToLog(LogLevel.DEBUG, "User: Select default files for restore..");
                                // Same flow as the backup defaults, but with the RESTORE type.
                                SelectScreen selectFrmR = new SelectScreen(logger, SelectScreen.BackupType.RESTORE);
                                selectFrmR.SelectDefaultFiles();
                                if (selectFrmR.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    changed = true;
                                    logger.AddToLog(LogLevel.DEBUG, "User: Selected files.");
                                    selectFrmR.GetSelectedFiles();
                                    Helper.LogHelper(LogLevel.DEBUG, "Default files saved!");
                                }
                                else
                                {
                                    Helper.LogHelper(LogLevel.DEBUG, "User: Canceled.");
                                }
                                selectFrmR.Dispose();
                                break;
                            case SettingsEntry.Save:
                                // Save is skipped when nothing changed. After a failed save,
                                // changed stays true, so Exit still warns.
                                if (changed)
                                {
                                    logger.AddToLog(LogLevel.DEBUG, "Attempting save..");
                                    if (Settings.Save(logger))
                                    {
                                        Helper.LogHelper(LogLevel.DEBUG, "Successfully saved!");
                                        changed = false;
                                    }
                                    else
                                    {
                                        Helper.LogHelper(LogLevel.DEBUG, "Unable to save. Check log for details.");
                                    }
                                }
                                else
                                {
                                    Helper.LogHelper(LogLevel.DEBUG, "No changes to save..");
                                }
                                break;
                            case SettingsEntry.Exit:
                                // With unsaved changes, N returns to the main menu with the edits
                                // kept in memory. Y reloads the file, so discarded edits do not
                                // remain in the shared Settings that later jobs use.
                                if (changed)
                                {
                                    string ui;
                                    do
                                    {
                                        Console.WriteLine("Discard all changes? Y/N?");
                                        ui = (Console.ReadLine() ?? "N").ToUpper();
                                        if (ui == "Y")
                                        {
                                            exit = true;
                                            Settings.Load(logger); // restore values from file
                                            break;
                                        }
                                    } while (ui != "N");
                                    // Leaves only the switch; after N, exit stays false and the
                                    // main loop shows the menu again.
                                    break;
                                }
                                else
                                {
                                    exit = true;
                                    Helper.LogHelper(LogLevel.DEBUG, "Exiting settings menu..");
                                }
                                break;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Value out of range!");
                    }
                }
                else
                {
                    // Shows the valid range, e.g. [1;10] with the ten labels above.
                    Console.WriteLine("Invalid input. Expected an integral number between [1;{0}]", entries.Length);
                }

            } while (!exit); // end main settings loop
        }

        #endregion
    }
}
