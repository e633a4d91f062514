/*
 * A command-line tool that controls a Windows service, taking a service name and a command (stop,
 * pause, continue or start) and reporting the outcome as an integer exit code. Main first checks
 * the argument count, then parses the command, then finds the service. It checks the service's
 * current status and capability flags before it sends the request. Only Stop waits for the new
 * status, and if that wait times out it falls back to killing a matching process.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Diagnostics;

namespace Minolin.Tools.ServiceManager
{
    /// <summary>
    /// Command for Controlling Service
    /// </summary>
    public enum Command
    {
        Stop,
        Pause,
        Continue,
        Start
    }

    /// <summary>
    /// Main casts these values to int and returns them as the process exit code, so callers such as
    /// scripts depend on the numbers staying fixed.
    /// </summary>
    public enum ExitCode
    {
        Success = 0,
        IncorrectParameter = 1,
        ServiceNotFound = 2,
        InvalidCommand = 3,
        UnknownError = 4,
        Permission = 5,
        InvalidOperation = 6,
        AlreadyStopped = 7,
        AlreadyStarted = 8,
        AlreadyPaused = 9
    }

    /// <summary>
    /// Main Program
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Exactly two arguments are expected: the service name first, then the command.
            if (args.Length == 2)
            {
                Command command;

                // The parse ignores case, so "stop" and "STOP" both work, and Enum.TryParse also
                // accepts numeric strings, so "3" maps to Start.
                if (Enum.TryParse(args[1], true, out command))
                {
                    var services = ServiceController.GetServices();

                    // The match is exact and case-sensitive against ServiceName, not the display
                    // name.
                    var service = services.FirstOrDefault(n => n.ServiceName == args[0]);

                    if (service != null)
                    {
                        // Any exception that escapes this block, including one from the kill
                        // fallback, becomes UnknownError.
                        try
                        {
                            switch (command)
                            {
                                case Command.Stop:
                                    if (service.Status == ServiceControllerStatus.Stopped)
                                        return (int)ExitCode.AlreadyStopped;

                                    // A service that is still starting (StartPending) may be
                                    // stopped as well as a running one.
                                    if (service.Status == ServiceControllerStatus.Running ||
                                        service.Status == ServiceControllerStatus.StartPending)
                                    {
                                        if (service.CanStop)
                                        {
                                            service.Stop();

                                            try
                                            {
                                                // The wait is at most 20 seconds; if it runs out,
                                                // the fallback below runs.
                                                service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 20));
                                            }
                                            catch (System.ServiceProcess.TimeoutException)
                                            {
                                                // The process lookup uses the service name as the
                                                // process name.
                                                var processes = Process.GetProcessesByName(args[0]);

                                                // A process is chosen only if its executable's
                                                // company name, after trimming, equals a fixed
                                                // string.
                                                var process = processes.FirstOrDefault(n => n.MainModule.FileVersionInfo.CompanyName.Trim() == "Contoso Systems Inc.");

                                                process.Kill();
                                            }
                                        }
                                        else return (int)ExitCode.Permission;
                                    }
                                    else return (int)ExitCode.InvalidOperation;

                                    break;

                                case Command.Pause:
                                    if (service.Status == ServiceControllerStatus.Paused)
                                        return (int)ExitCode.AlreadyPaused;

                                    // Pausing is allowed only from Running, so a service in a
                                    // pending state returns InvalidOperation.
                                    if (service.Status == ServiceControllerStatus.Running)
                                    {
                                        if (service.CanPauseAndContinue)
                                            service.Pause();
                                        else return (int)ExitCode.Permission;
                                    }
                                    else return (int)ExitCode.InvalidOperation;

                                    break;
                                case Command.Continue:
                                    // A running service counts as AlreadyStarted here, because
                                    // there is nothing to continue.
                                    if (service.Status == ServiceControllerStatus.Running)
                                        return (int)ExitCode.AlreadyStarted;

                                    if (service.Status == ServiceControllerStatus.Paused)
                                    {
                                        if (service.CanPauseAndContinue)
                                            service.Continue();
                                        else return (int)ExitCode.Permission;
                                    }
                                    else return (int)ExitCode.InvalidOperation;

                                    break;
                                case Command.Start:
                                    if (service.Status == ServiceControllerStatus.Running)
                                        return (int)ExitCode.AlreadyStarted;

                                    // Start is sent only from Stopped; a Paused or StopPending
                                    // service gets InvalidOperation, not AlreadyStarted.
                                    if (service.Status == ServiceControllerStatus.Stopped)
                                        service.Start();
                                    else return (int)ExitCode.InvalidOperation;

                                    break;
                            }

                            // Success means the request was sent; for Pause, Continue and Start
                            // the new status is not checked.
                            return (int)ExitCode.Success;
                        }
                        #region Exception Handling

                        catch
                        {
                            // This catch-all turns any failure, such as an access error from the
                            // controller, into one generic code.
                            return (int)ExitCode.UnknownError;
                        }

                        #endregion
                    }
                    else
                        return (int)ExitCode.ServiceNotFound;
                }
                else return (int)ExitCode.InvalidCommand;
            }
            else
                return (int)ExitCode.IncorrectParameter;
        }
    }
}

/*
 Return value
 ------------
 0: Success
 1: Incorrect Parameter
 2: Service not found
 3: Invalid Command
 4: Unknown error
 5: Permission
 6: Invalid operation
 7: Already stopped
 8: Already started
 9: Already paused
 */
