/*
 * Lets a service executable install, uninstall, start, stop and configure itself from its own
 * command line. MakeSelfInstallableWithStatus lowercases the arguments and dispatches them.
 * Switches such as /install or /stop reach InstallService, UninstallService, StartService and
 * StopService, and /agent: switches do the same for a companion service whose name ends in _Agent.
 * With no switch it opens a manager window or runs the service. RunServiceCommand relaunches an
 * executable elevated with one of these switches and reports the child's exit code as an ExitCode.
 * Helpers read a service's registered image path, its process id through WMI, and a file's product
 * version through the Win32 version API.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Windows;
using Microsoft.Win32;

namespace Solmevel.ServiceProcess
{
    /// <summary>
    /// Extension methods on ServiceController plus static entry points. The class has no fields, so
    /// every call works only from its arguments, the registry, WMI and the service control manager.
    /// </summary>
    public static class InstallHelper
    {
        #region File Version
        
        /// <summary>
        /// Mirrors one 64-bit version field of the fixed file info as four 16-bit parts. Minor
        /// comes before Major, and Revision before Build, because each 32-bit half keeps its high
        /// part in the upper word, which sits second in memory on little-endian Windows. Reordering
        /// these fields would swap the numbers read back.
        /// </summary>
        struct Version
        {
            public ushort Minor;
            public ushort Major;
            public ushort Revision;
            public ushort Build;   
        }

        /// <summary>
        /// Sequential layout matching the fixed version block returned for the root query. The
        /// marshaller copies it field by field from the pointer VerQueryValue yields, so field
        /// order and sizes must not change.
        /// </summary>
        struct VS_FIXEDFILEINFO
        {
            public uint dwSignature;
            public uint dwStrucVersion;
            public InstallHelper.Version FileVersion;
            public InstallHelper.Version ProductVersion;
            public uint dwFileFlagsMask;
            public uint dwFileFlags;
            public uint dwFileOS;
            public uint dwFileType;
            public uint dwFileSubtype;
            public uint dwFileDateMS;
            public uint dwFileDateLS;
        }

        /// <summary>
        /// Returns the size in bytes of the file's version resource, or 0 when there is none or the
        /// call fails; the handle argument is passed as 0.
        /// </summary>
        [DllImport("Api-ms-win-core-version-l1-1-0.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "GetFileVersionInfoSize", SetLastError = true)]
        private static extern uint GetFileVersionInfoSize(string lptstrFilename, uint lpdwHandle = 0);

        /// <summary>
        /// Copies the version resource into the caller's buffer of dwLen bytes.
        /// </summary>
        [DllImport("Api-ms-win-core-version-l1-1-0.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "GetFileVersionInfo", SetLastError = true)]
        private static extern bool GetFileVersionInfo(string lptstrFilename, uint dwHandle,
                                                      uint dwLen, IntPtr lpData);

        /// <summary>
        /// Looks up a value inside a loaded version resource. The subblock path "\" selects the
        /// fixed file info, and the returned pointer points into pBlock, so it is valid only while
        /// that buffer lives.
        /// </summary>
        [DllImport("Api-ms-win-core-version-l1-1-0.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "VerQueryValue", SetLastError = true)]
        private static extern bool VerQueryValue(IntPtr pBlock, string lpSubBlock,
                                                 out IntPtr lplpBuffer, out UInt32 puLen);

        public static System.Version GetFileVersion(string fileName)
        {
            uint tmp;

            uint ver_size = GetFileVersionInfoSize(fileName);

            System.Version version = null;

            if (ver_size != 0)
            {
                // Unmanaged buffer sized from the first call. It is freed in the finally block
                // only after the struct has been copied out, since sub_block_ptr points into it.
                IntPtr ver_ptr = Marshal.AllocHGlobal((Int32)ver_size);

                try
                {
                    if (GetFileVersionInfo(fileName, 0, ver_size, ver_ptr))
                    {
                        IntPtr sub_block_ptr;

                        if (VerQueryValue(ver_ptr, @"\", out sub_block_ptr, out tmp))
                        {
                            // Copies the struct out of the unmanaged buffer so its values survive
                            // FreeHGlobal.
                            VS_FIXEDFILEINFO fixed_file_info = (VS_FIXEDFILEINFO)Marshal.PtrToStructure(sub_block_ptr, typeof(VS_FIXEDFILEINFO));

                            version = new System.Version(fixed_file_info.ProductVersion.Major, fixed_file_info.ProductVersion.Minor, fixed_file_info.ProductVersion.Build, fixed_file_info.ProductVersion.Revision);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ver_ptr);
                }
            }

            return version;
        }
        #endregion        
        
        /// <summary>
        /// Retourne le nom du fichier du service.
        /// </summary>
        public static string GetImagePath(this ServiceController controller)
        {
            // Services are registered under this key by name, and ImagePath holds the command
            // line, possibly quoted and followed by switches.
            string keyPath = @"SYSTEM\CurrentControlSet\Services\" + controller.ServiceName;

            var root = Registry.LocalMachine;

            RegistryKey regkey = root.OpenSubKey(keyPath);

            // Quotes are removed from the whole value, so "C:\Svc\App.exe" /s becomes
            // C:\Svc\App.exe /s, and callers must strip any switches themselves. A missing key or
            // value makes this line throw a NullReferenceException.
            string imagePath = regkey.GetValue("ImagePath").ToString().Replace("\"", "");

            regkey.Close();

            // Expands variables such as %SystemRoot% so the result is a usable file system path.
            return Environment.ExpandEnvironmentVariables(imagePath);
        }

        /// <summary>
        /// Asks WMI for the process id of the named service. The name is escaped for a WQL string
        /// literal: each backslash is doubled and each single quote gets a backslash, so O'Svc
        /// becomes O\'Svc. It returns null when no service matches, and keeps the last row's value
        /// if several come back.
        /// </summary>
        public static uint? GetProcessID(string serviceName)
        {
            uint? processID = null;
            string safeName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            string query = string.Format("SELECT PROCESSID FROM WIN32_SERVICE WHERE NAME = '{0}'", safeName);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            foreach (System.Management.ManagementObject mngntObj in searcher.Get())
            {
                // The cast unboxes the WMI value, which arrives as a boxed uint.
                processID = (UInt32)(mngntObj["PROCESSID"]);
            }
            return processID;
        }

        /// <summary>
        /// Extension form used by GetProcess; it queries by ServiceName, not by display name.
        /// </summary>
        public static uint? GetProcessID(this ServiceController controller)
        {
            return GetProcessID(controller.ServiceName);
        }
        /// <summary>
        /// Returns null only when WMI finds no service of that name. Otherwise it returns
        /// Process.GetProcessById for the reported id, which throws when no such process exists.
        /// </summary>
        public static Process GetProcess(this ServiceController controller)
        {
            uint? processID = GetProcessID(controller);
            if (processID != null)
                return Process.GetProcessById((int)processID);
            else
                return null;
        }

        /// <summary>
        /// RunServiceCommand turns each name into a switch by adding "/" in front, for example
        /// /Restart. The dispatcher lowercases arguments, so these match /restart and the others.
        /// </summary>
        public enum Command { Start, Stop, Restart, Install, Uninstall }

        /// <summary>
        /// Values double as process exit codes in declaration order, from Success as 0 to
        /// IsNotRunning as 8. RunServiceCommand casts the child's numeric exit code back to this
        /// enum, so the name is meaningful only when the child exits with one of these values.
        /// </summary>
        public enum ExitCode { Success, NotHandled, ServiceNotFound, Error, Permission, IncompatibleParameters, InvalidOperation, IsNotStopped, IsNotRunning }

        /// <summary>
        /// Runs the service command such as Start, Stop, Restart, Install or Uninstall.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="processName">Process name.</param>
        /// <param name="logger">Logger.</param>
        public static void RunServiceCommand(Command command, Action<ExitCode> callback, string processName = null, Logger logger = null)
        {
            // Defaults to the running executable, so a program can relaunch itself with a command
            // switch.
            if (processName == null)
                processName = Process.GetCurrentProcess().MainModule.FileName;

            Process process = new Process();
            // Needed for Exited to fire. The handler then reports the exit code and disposes the
            // process, so the caller never owns it, and the callback runs on whichever thread
            // raises Exited.
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) =>
                {
                    var p = (Process)s;
                    if (callback != null)
                        callback((ExitCode)(p).ExitCode);
                    p.Dispose();
                };

            // Builds a command such as App.exe /Install. The runas verb asks Windows to start it
            // elevated, which shows a consent prompt.
            process.StartInfo = new ProcessStartInfo(processName, string.Format("/{0}", command));
            process.StartInfo.Verb = "runas";

            // If the start fails, for example when the consent prompt is declined, the process is
            // disposed. The error is then logged when a logger is given and rethrown otherwise,
            // and the callback is never called.
            try
            {
                process.Start();
            }
            catch(Exception ex)
            {
                process.Dispose();
                if (logger != null)
                    logger.AddLog("RunServiceCommand", ex);
                else
                    throw;
            }
        }

        /// <summary>
        /// Registers the companion agent as &lt;name&gt;_Agent, started automatically under
        /// LocalSystem, with agent:run as its switch. The service control manager then launches
        /// this same executable with /agent:run, which the dispatcher's default agent case turns
        /// into a SelfStartService.
        /// </summary>
        internal static void InstallAgent(string serviceName)
        {
            InstallService(serviceName + "_Agent", serviceName + "_Agent", ServiceStartMode.Automatic, ServiceAccount.LocalSystem, serviceName + " Service Monitoring Agent", null, null, false, "agent:run", null);
        }

        /// <summary>
        /// Registers this executable as a Windows service through a TransactedInstaller holding one
        /// ServiceInstaller and one ServiceProcessInstaller. If either installer fails, the
        /// transaction rolls back the other's changes, and exceptions reach the caller.
        /// </summary>
        internal static void InstallService(string serviceName, string displayName, ServiceStartMode startMode, 
            ServiceAccount serviceAccont, string description, string userName, string password,bool delayedAutoStart,string serviceSwitch,string[] servicesDependedOn)
        {
            var transactedInstaller = new TransactedInstaller();
            var mngr = new Hashtable();
            
            var serviceInstaller = new ServiceInstaller();
            var processInstaller = new ServiceProcessInstaller();
            // An empty or null display name falls back to the service name.
            if (!string.IsNullOrEmpty(displayName))
                serviceInstaller.DisplayName = displayName;
            else
                serviceInstaller.DisplayName = serviceName;

            serviceInstaller.Description = description;
            serviceInstaller.ServiceName = serviceName;
            serviceInstaller.StartType = startMode;
            serviceInstaller.DelayedAutoStart = delayedAutoStart;
            serviceInstaller.ServicesDependedOn = servicesDependedOn;

            // Username and password take effect only when the account is User; they are passed
            // through as received.
            processInstaller.Account = serviceAccont;
            processInstaller.Password = password;
            processInstaller.Username = userName;

            transactedInstaller.Installers.Add(serviceInstaller);
            transactedInstaller.Installers.Add(processInstaller);
            // The log file name is FriendlyName with InstallLog.txt appended, so App.exe gives
            // App.exeInstallLog.txt. The empty array means no extra command-line options for the
            // installers.
            transactedInstaller.Context =
                new System.Configuration.Install.InstallContext(AppDomain.CurrentDomain.FriendlyName + "InstallLog.txt"
                    , new string[] { });

            // assemblypath becomes the service's registered command line. With no switch it is the
            // bare path; with switch s it is "C:\Svc\App.exe" /s, quoted so a path with spaces
            // stays one token. Joining BaseDirectory and FriendlyName relies on BaseDirectory
            // ending in a separator.
            if (string.IsNullOrEmpty(serviceSwitch))
                transactedInstaller.Context.Parameters.Add("assemblypath", AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName);
            else
                transactedInstaller.Context.Parameters.Add("assemblypath", "\"" + AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName + "\" /" + serviceSwitch);

            // The empty Hashtable receives the state that a later rollback or uninstall would use.
            transactedInstaller.Install(mngr);
        }


        /// <summary>
        /// Stops a service and waits for it to reach Stopped. Only Running or Stopped services are
        /// handled: a paused or pending one returns IsNotRunning, and an already stopped one is
        /// logged and counts as Success. The wait defaults to 10 seconds and can be changed with an
        /// argument such as /t:30.
        /// </summary>
        internal static ExitCode StopService(string serviceName, string[] args, Logger logger)
        {
            var service = ServiceController.GetServices().FirstOrDefault(n => n.ServiceName == serviceName);

            if (service == null)
            {
                return ExitCode.ServiceNotFound;
            }
            else if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.Stopped)
            {
                return ExitCode.IsNotRunning;
            }
            else
            {
                if (service.Status == ServiceControllerStatus.Stopped)
                    logger.AddLog("Service is already stopped");
                else
                {
                    int timeout = 10;
                    // Matches an argument that begins with /t:; the rest, for /t:30 the text 30,
                    // is parsed as whole seconds.
                    string timeoutParameter = args.FirstOrDefault(n => n.IndexOf("/t:") == 0);
                    if (timeoutParameter != null)
                    {
                        timeoutParameter = timeoutParameter.Substring(3);
                        if (!int.TryParse(timeoutParameter, out timeout))
                            logger.AddLog(string.Format("Invalid timeout value: {0}", timeoutParameter));
                    }
                    try
                    {
                        service.Stop();
                        // Blocks for up to timeout seconds. On expiry, a TimeoutException from
                        // System.ServiceProcess sends control to the kill branch below.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, new System.TimeSpan(0, 0, timeout));
                        service.Dispose();
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        // The kill branch looks the process up through WMI and terminates it. It
                        // returns Error whether or not the kill succeeds, so a restart does not
                        // start the service afterwards.
                        logger.AddLog("Trying to kill service");
                        var process = service.GetProcess();
                        if (process == null)
                            logger.AddLog("Process not found");
                        else
                        {
                            try
                            {
                                process.Kill();
                                process.WaitForExit(timeout);
                            }
                            catch(Exception ex)
                            {
                                logger.AddLog(string.Format("Can not kill process {0}", process.ProcessName), ex);
                            }
                            process.Dispose(); 
                        }
                        service.Dispose();
                        
                        return ExitCode.Error;
                    }
                    catch (System.Exception ex)
                    {
                        // Any other failure, such as lacking rights to control the service, is
                        // logged and reported as Error.
                        if (logger != null)
                            logger.AddLog("Can Not Stop Service", ex);
                        
                        return ExitCode.Error;
                    }
                }

                return ExitCode.Success;
            }
        }

        /// <summary>
        /// Starts a service only when it is Stopped; any other state returns IsNotStopped without
        /// acting. Success means the start request was accepted, because the method does not wait
        /// for Running.
        /// </summary>
        internal static ExitCode StartService(string serviceName, Logger logger)
        {
            var service = ServiceController.GetServices().FirstOrDefault(n => n.ServiceName == serviceName);

            if (service == null)
            {
                return ExitCode.ServiceNotFound;
            }
            else if (service.Status != ServiceControllerStatus.Stopped)
            {
                return ExitCode.IsNotStopped;
            }
            else
            {
                try
                {
                    service.Start();
                }
                catch (System.Exception ex)
                {
                    if (logger != null)
                        logger.AddLog("Can Not Start Service", ex);

                    return ExitCode.Error;
                }
            }

            return ExitCode.Success;
        }

        /// <summary>
        /// Removes a service registration using the same installer pair as InstallService, matched
        /// by ServiceName. Uninstall receives null because no saved install state is passed.
        /// </summary>
        internal static void UninstallService(string serviceName, string displayName)
        {
            var transactedInstaller = new TransactedInstaller();
            var serviceInstaller = new ServiceInstaller();
            var processInstaller = new ServiceProcessInstaller();
            if(!string.IsNullOrEmpty(displayName))
            serviceInstaller.DisplayName = displayName;
            else
            serviceInstaller.DisplayName = serviceName;
            serviceInstaller.ServiceName = serviceName;

            transactedInstaller.Installers.Add(serviceInstaller);
            transactedInstaller.Installers.Add(processInstaller);
            transactedInstaller.Context =
                new System.Configuration.Install.InstallContext(AppDomain.CurrentDomain.FriendlyName + "InstallLog.txt"
                    , new string[] { });

            transactedInstaller.Context.Parameters.Add("assemblypath", AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName);

            transactedInstaller.Uninstall(null);
        }

        /// <summary>
        /// Copies each file into the target folder under its own name, overwriting any existing
        /// file, and logs a line before and after each copy. A failure on one file is logged and
        /// the loop goes on with the next, so one locked file does not stop the rest.
        /// </summary>
        private static void Copy(string target, Logger logger, params FileInfo[] files)
        {
            foreach (var file in files)
            {
                if (logger != null)
                    logger.AddLog(string.Format("Copying file '{0}'.", file.FullName));

                try
                {
                    if (logger != null)
                        File.Copy(file.FullName, target + "\\" + file.Name, true);

                    logger.AddLog("Success");
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.AddLog("Error", ex);
                }
            }
        }

        /// <summary>
        /// Opens the configuration window, but first checks where the service is already installed.
        /// If a service with this name exists and its registered executable differs from the
        /// running one, it compares product versions. An older installed copy may be overwritten
        /// with this folder's files and relaunched, and an equal or newer one may be launched
        /// instead; in each of these cases this window is not shown. The window opens only when no
        /// such service exists or the paths match, and for one instance per service name.
        /// </summary>
        private static void StartSeviceManager(string[] args, ServiceBase service, Logger logger, 
            string displayName, ServiceStartMode startMode, ServiceAccount serviceAccont, string description, 
            string userName, string pass, bool delayedAutoStart, bool serviceWithoutSwitch,params string[] servicesDependedOn)
        {
            // Everything below runs only when ProgramHelper.CheckAndRerunInAdmin returns true.
            if (ProgramHelper.CheckAndRerunInAdmin(args, new string[]{  }))
            {
                bool canRun = true;
                var services = ServiceController.GetServices();
                // Null when the service is not installed; the window then receives null.
                var wcfHostService = services.FirstOrDefault(n => n.ServiceName == service.ServiceName);
                if (wcfHostService != null)
                {
                    if(logger != null)
                        logger.AddLog(string.Format("Service '{0}' found.", service.ServiceName));
                    
                    string installAddress = wcfHostService.GetImagePath();

                    // Cuts anything after the executable name, so C:\Svc\App.exe /s becomes
                    // C:\Svc\App.exe; adding 4 to the index keeps the .exe itself.
                    int index = installAddress.LastIndexOf(".exe");

                    installAddress = installAddress.Substring(0, index + 4);

                    // A registration whose executable no longer exists ends the whole flow with a
                    // message.
                    if (!File.Exists(installAddress))
                    {
                        MessageBox.Show(string.Format("The file '{0}' for installed service name '{1}' display name '{2}' does not exists.", installAddress, service.ServiceName, wcfHostService.DisplayName));
                        return;
                    }

                    
                    string currentAddress = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;
                    if (logger != null)
                        logger.AddLog(string.Format("Installed address:'{0}' Current Address:'{1}'", installAddress, currentAddress));
                    // The comparison ignores case, as Windows paths do.
                    if (string.Compare(installAddress, currentAddress, true) != 0)
                    {
                        // Running from another location never opens the window here; the user is
                        // pointed at the installed copy instead.
                        canRun = false;
                        var host_Version = InstallHelper.GetFileVersion(installAddress);
                        var current_Version = InstallHelper.GetFileVersion(currentAddress);
                        if (host_Version < current_Version)
                        {
                            if (MessageBox.Show("An older version is already installed in another location. Do you want to overwrite files?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // The service is stopped first, waiting up to 30 seconds, so its
                                // files can be replaced. A failure logs the error and abandons the
                                // update.
                                if (wcfHostService.Status != ServiceControllerStatus.Stopped)
                                {
                                    {
                                        try
                                        {
                                            wcfHostService.Stop();
                                            wcfHostService.WaitForStatus(ServiceControllerStatus.Stopped, new System.TimeSpan(0, 0, 30));
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.AddLog("Stopping service error", ex);
                                            return;
                                        }
                                    }
                                }

                                var host_FileInfo = new FileInfo(installAddress);
                                var current_FileInfo = new FileInfo(currentAddress);
                                var host_path = host_FileInfo.Directory.FullName;
                                var current_folder = current_FileInfo.Directory;
                                
                                // Copies every .dll and .pdb from this executable's folder, then
                                // the executable itself, into the installed folder, overwriting
                                // files with the same names.
                                Copy(host_path, logger, current_folder.GetFiles("*.dll"));
                                Copy(host_path, logger, current_folder.GetFiles("*.pdb"));
                                Copy(host_path, logger, current_FileInfo);
                                
                                // Relaunches the updated installed copy with the same arguments,
                                // already lowercased, joined by spaces.
                                Process.Start(installAddress, MergeArguments(args));
                            }
                        }
                        else if (host_Version > current_Version)
                        {
                            if (MessageBox.Show("A newer version is already installed in another location. Do you want to run newer version?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                Process.Start(installAddress, MergeArguments(args));
                            }
                        }
                        else
                        {
                            // Equal versions get the same prompt as a newer installed copy.
                            if (MessageBox.Show("A newer version is already installed in another location. Do you want to run newer version?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                Process.Start(installAddress, MergeArguments(args));
                            }
                        }
                    }
                }

                if (canRun)
                {
                    // Guards against a second manager window for the same service, keyed on
                    // ServiceName plus ManagerWindow.
                    if (ProgramHelper.CheckForSingleInstance(service.ServiceName + "ManagerWindow"))
                    {
                        // Later log entries from the window carry this prefix.
                        logger.Prefix = "CONFIG_UI";
                        var managerWindow = new ServiceManagerWindow(wcfHostService, service.ServiceName, displayName, startMode, serviceAccont, description, userName, pass, delayedAutoStart, serviceWithoutSwitch, servicesDependedOn, logger);
                        managerWindow.ShowDialog();
                    }
                    else
                        MessageBox.Show("Another instance is running.");
                }
            }
        }

        /// <summary>
        /// Joins the arguments with single spaces, so /m and /t:5 become "/m /t:5"; an empty array
        /// gives an empty string.
        /// </summary>
        private static string MergeArguments(string[] args)
        {
            string argsStr = "";
            foreach (var param in args)
            {
                if (argsStr != "")
                    argsStr += " ";
                argsStr += param;
            }

            return argsStr;
        }

        
        /// <summary>
        /// Boolean form of MakeSelfInstallableWithStatus. It returns true whenever the arguments
        /// were handled, including handled failures, and false only for NotHandled, which tells the
        /// caller to carry on with its own startup.
        /// </summary>
        public static bool MakeSelfInstallable<I>(string[] args,Logger logger,string displayName = "",ServiceStartMode startMode = ServiceStartMode.Automatic
            ,ServiceAccount serviceAccont = ServiceAccount.LocalSystem,string description = "",string userName = null,string pass = null,bool delayedAutoStart = false
            ,bool serviceWithoutSwitch = false,bool managerWithoutSwitch = true, params string[] servicesDependedOn)
            where I : ServiceBase
        {
            var exitCode = MakeSelfInstallableWithStatus<I>(args, logger, displayName, startMode, serviceAccont, description, userName, pass, delayedAutoStart, serviceWithoutSwitch, managerWithoutSwitch, servicesDependedOn);
            return exitCode != ExitCode.NotHandled;
        }

        /// <summary>
        /// Central dispatcher for the executable's command line. It returns NotHandled when nothing
        /// applies: unrecognised switches, or no arguments in a non-interactive process that is not
        /// in session 0 with serviceWithoutSwitch set. The install, uninstall, start, stop and
        /// restart branches first need CheckAndRerunInAdmin to return true. When it returns false
        /// they do nothing and report Success.
        /// </summary>
        public static ExitCode MakeSelfInstallableWithStatus<I>(string[] args, Logger logger, string displayName = "", ServiceStartMode startMode = ServiceStartMode.Automatic
            , ServiceAccount serviceAccont = ServiceAccount.LocalSystem, string description = "", string userName = null, string pass = null, bool delayedAutoStart = false
            , bool serviceWithoutSwitch = false, bool managerWithoutSwitch = true, params string[] servicesDependedOn)
            where I : ServiceBase
        {
            logger.Prefix = "CONFIG";
            ExitCode returnValue = ExitCode.NotHandled;
            I service = default(I);
            
            try
            {
                // The service instance is created even for commands that need only its
                // ServiceName. A constructor failure is logged and returned as Error.
                service = Activator.CreateInstance<I>();
                    
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.AddLog("Can Not Create Instance From Service", ex);

                return ExitCode.Error;
            }

            // Lowercased once here, so every comparison below uses lowercase literals and switches
            // match in any case.
            args = args.Select(n => n.ToLower()).ToArray();
            if (args.Length == 0)
            {
                // A user launch without arguments opens the manager only when managerWithoutSwitch
                // is set; otherwise NotHandled is returned.
                if (Environment.UserInteractive)
                {
                    if (managerWithoutSwitch)
                    {
                        
                        StartSeviceManager(args, service, logger, displayName, startMode, serviceAccont, description, userName, pass, delayedAutoStart, serviceWithoutSwitch, servicesDependedOn);
                        returnValue = ExitCode.Success;
                    }
                }
                else
                {
                    // The service control manager starts services in session 0. With
                    // serviceWithoutSwitch the service was registered without /s, so a bare start
                    // there runs the service. ServiceBase.Run blocks until the service stops, so
                    // the prefix below changes only afterwards.
                    if (Process.GetCurrentProcess().SessionId == 0 && serviceWithoutSwitch)
                    {
                        ServiceBase.Run(service);
                        logger.Prefix = "SERVICE";
                        returnValue = ExitCode.Success;
                    }
                }
            }
            else if (args.Any(n => n == "/m" || n == "/manager"))
            {
                StartSeviceManager(args, service, logger, displayName, startMode, serviceAccont, description, userName, pass, delayedAutoStart, serviceWithoutSwitch, servicesDependedOn);
                returnValue = ExitCode.Success;
            }
            else if (args.Any(n => n == "/s" || n == "/service"))
            {
                logger.Prefix = "SERVICE";
                ServiceBase.Run(service);
                returnValue = ExitCode.Success;
            }
            else
            {
                // Requires at least one character after /agent:, so a bare /agent: is ignored and
                // ends as NotHandled.
                var agentSwitch = args.FirstOrDefault(n => n.Length > 7 && n.Substring(0, 7) == "/agent:");
                if (agentSwitch != null)
                {
                    agentSwitch = agentSwitch.Substring(7);
                    // install, uninstall, start and stop manage the <name>_Agent service. Any
                    // other word, such as run from the agent's registered command line, runs the
                    // agent itself.
                    switch (agentSwitch)
                    {
                        case "install":
                            if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                            {
                                try
                                {
                                    InstallAgent(service.ServiceName);
                                }
                                catch(Exception ex)
                                {
                                    if (logger != null)
                                        logger.AddLog("Install Agent Service", ex);
                                    
                                    return ExitCode.Error;
                                }
                            }
                            returnValue = ExitCode.Success;
                            break;
                        case "uninstall":
                            if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                            {
                                try
                                {
                                    UninstallService(service.ServiceName + "_Agent", null);
                                }
                                catch (Exception ex)
                                {
                                    if (logger != null)
                                        logger.AddLog("Uninstall Agent Service", ex);

                                    return ExitCode.Error;
                                }
                            }
                            returnValue = ExitCode.Success;
                            break;
                        case "start":
                        {
                            if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                            {
                                returnValue = StartService(service.ServiceName + "_Agent", logger);
                            }
                            else
                                returnValue = ExitCode.Success;
                            break;
                        }
                        case "stop":
                            if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                            {
                                returnValue = StopService(service.ServiceName + "_Agent",args, logger);
                            }
                            else
                                returnValue = ExitCode.Success;
                            break;
                        
                        default:
                        {
                            logger.Prefix = "SERVICEAGENT";
                            int? port = null;
                            // An optional /p: argument picks the agent's port, and only values
                            // above 10000 are kept. So /p:12000 gives 12000, while /p:8080 or
                            // /p:abc leaves the port null.
                            agentSwitch = args.FirstOrDefault(n => n.Substring(0, 3) == "/p:");
                            if (agentSwitch != null)
                            {
                                int a;
                                if (int.TryParse(agentSwitch.Substring(3), out a))
                                {
                                    if (a > 10000)
                                        port = a;
                                }
                            }
                
                            // Blocks while the agent service runs; SelfStartService receives the
                            // main service name and the chosen port.
                            ServiceBase.Run(new SelfStartService(service.ServiceName, port, logger));
                            returnValue = ExitCode.Success;
                            break;
                        }
                    }
                }
                else
                {
                    // Rejects contradictory pairs before acting: install with uninstall, install
                    // with stop, uninstall with start, and stop with start. Other combinations run
                    // together, so /i /start installs and then starts.
                    if ((args.Any(n => n == "/i" || n == "/install") && args.Any(n => n == "/u" || n == "/uninstall"))
                        || (args.Any(n => n == "/i" || n == "/install") && args.Any(n => n == "/stop"))
                        || (args.Any(n => n == "/u" || n == "/uninstall") && args.Any(n => n == "/start"))
                        || (args.Any(n => n == "/stop") && args.Any(n => n == "/start")))
                    {
                        logger.AddLog("Incompatible Parameters");
                        return ExitCode.IncompatibleParameters;
                    }

                    // Switches run in a fixed order, whatever their order on the command line:
                    // install, start, stop, restart, uninstall. Each later step overwrites
                    // returnValue, so the last step's code is returned. An install or uninstall
                    // exception returns Error at once.
                    if (args.Any(n => n == "/i" || n == "/install"))
                    {
                        if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                        {
                            try
                            {
                                // The service is registered with switch s, giving a command line
                                // ending in /s. When serviceWithoutSwitch is set, the bare path is
                                // registered instead and the no-argument branch above runs it.
                                InstallService(service.ServiceName, displayName, startMode, serviceAccont, description, userName, pass,delayedAutoStart, serviceWithoutSwitch ? "" : "s",servicesDependedOn);
                            }
                            catch (Exception ex)
                            {
                                if (logger != null)
                                    logger.AddLog("Install Service", ex);

                                return ExitCode.Error;
                            }
                        }
                        returnValue = ExitCode.Success;
                    }
                        
                    if (args.Any(n => n == "/start"))
                    {
                        if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                        {
                            returnValue = StartService(service.ServiceName, logger);
                        }
                        else
                            returnValue = ExitCode.Success;
                    }
                    if (args.Any(n => n == "/stop"))
                    {
                        if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                        {
                            returnValue = StopService(service.ServiceName, args, logger);
                        }
                        else
                            returnValue = ExitCode.Success;
                    }

                    if (args.Any(n => n == "/restart"))
                    {
                        if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                        {
                            // Restart starts the service again only if the stop returned Success.
                            // A stop that timed out and killed the process returns Error, so no
                            // start follows.
                            returnValue = StopService(service.ServiceName, args, logger);
                            if (returnValue == ExitCode.Success)
                            {
                                returnValue = StartService(service.ServiceName, logger);
                            }
                        }
                        else
                            returnValue = ExitCode.Success;
                    }

                    if (args.Any(n => n == "/u" || n == "/uninstall"))
                    {
                        if (ProgramHelper.CheckAndRerunInAdmin(args, new string[] { }))
                        {
                            try
                            {
                                // Passes the caller's display name, while removal itself goes by
                                // service name.
                                UninstallService(service.ServiceName, displayName);
                            }
                            catch (Exception ex)
                            {
                                if (logger != null)
                                    logger.AddLog("Uninstall Service", ex);

                                return ExitCode.Error;
                            }
                        }
                        returnValue = ExitCode.Success;
                    }
                }
            }

            return returnValue;
        }
    }
}
