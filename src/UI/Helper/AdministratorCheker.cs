/*
 * Checks whether the current Windows user is in the built-in Administrators role and can also show
 * an error dialog when the user is not.
 */
using System.Security.Principal;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.Helper
{
    public class AdministratorCheker
    {
        public static bool IsAdministrator()
        {
            using var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool IsAdministratorAndShowInfo()
        {
            bool result = IsAdministrator();
            if (!result)
            {
                // The dialog is modal, and false is still returned after the user closes it.
                new MessageBoxAdmistratorError().ShowDialog();
                return result;
            }
            return result;
        }
    }
}
