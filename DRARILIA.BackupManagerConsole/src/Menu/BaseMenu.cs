/*
 * Common base of the console menus: holds the logger passed in and requires each menu to implement
 * Run.
 */
using DRARILIA.HelperLib;
namespace DRARILIA.BackupManagerConsole.Menu
{
    internal abstract class BaseMenu
    {
        #region variables

        protected ILogger logger;

        #endregion
        #region constructor

        public BaseMenu(ILogger logger)
        {
            this.logger = logger;
        }
        #endregion
        #region methods
        internal abstract void Run();
        
        #endregion
    }
}
