using System.IO;
using System.Security.AccessControl;

namespace Minolin.Installer
{
    /// <summary>
    /// Set-up steps the programs run from their command line (the /td switch).
    /// </summary>
    public static class InstallerHelper
    {
        /// <summary>
        /// Gives account full control of the folder at path, inherited by its files and
        /// sub-folders. Throws when the folder does not exist, the account is not known or the
        /// caller may not change the folder's access rules.
        /// </summary>
        public static void SetFolderFullPermission(string path, string account)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
            directorySecurity.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            directoryInfo.SetAccessControl(directorySecurity);
        }
    }
}
