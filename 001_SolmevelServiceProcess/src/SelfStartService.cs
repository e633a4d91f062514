/*
 * Keeps another Windows service running: it registers under the watched service's name with
 * "_Agent" appended, and while it runs, a one-shot timer checks the watched service and starts it
 * when it is found stopped. The timer is re-armed only at the end of a successful check, so checks
 * never overlap, and each gap is measured from the end of the previous check. Any exception during
 * a check stops the agent itself.
 */
using System;
using System.ServiceProcess;
using System.Threading;

namespace Solmevel.ServiceProcess
{
    class SelfStartService : ServiceBase
    {
        readonly Timer prvTimer;
        readonly int prvCheckPeriod;
        readonly Logger prvLogger;
        readonly ServiceController prvServiceController;
        readonly static TimeSpan WaitForStatusTimeout = new TimeSpan(0, 0, 30);
        readonly static TimeSpan CheckPeriodeDefault = new TimeSpan(0, 0, 3);
        public SelfStartService(string serviceName, int? checkPeriod, Logger logger)
        {
            // Created disarmed; OnStart arms it, so no check runs before the service has started.
            prvTimer = new Timer(CheckAndStartService, null, Timeout.Infinite, Timeout.Infinite);
            // Period in milliseconds; null gives 3000 from the three-second default.
            prvCheckPeriod = checkPeriod ?? (int)CheckPeriodeDefault.TotalMilliseconds;
            prvServiceController = new ServiceController(serviceName);
            // For serviceName "Foo", the controller watches "Foo" while this service registers as
            // "Foo_Agent".
            ServiceName = serviceName + "_Agent";
            prvLogger = logger;
        }
        protected override void OnStart(string[] args)
        {
            prvTimer.Change(prvCheckPeriod, Timeout.Infinite);
        }
        protected override void OnStop()
        {
            prvTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }
        void CheckAndStartService(object arg)
        {
            try
            {
                prvServiceController.Refresh();
                if (prvServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    prvServiceController.Start();
                    // Blocks the timer thread for up to 30 seconds; a timeout throws into the
                    // catch below, which stops the agent.
                    prvServiceController.WaitForStatus(ServiceControllerStatus.Running, WaitForStatusTimeout);
                    if (prvServiceController.Status != ServiceControllerStatus.Running)
                        prvLogger?.AddLog(string.Format("CheckAndStartService Can Not Run Service {0}", prvServiceController.ServiceName), LoggingLevel.Low);
                }
                else if (prvServiceController.Status != ServiceControllerStatus.Running)
                    prvLogger?.AddLog(string.Format("Service: '{0}' can not be started. Current State: '{1}'", prvServiceController.ServiceName, prvServiceController.Status), LoggingLevel.Low);
                prvTimer.Change(prvCheckPeriod, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                prvLogger?.AddLog("CheckAndStartService Error", ex, LoggingLevel.Low);
                Stop();
            }
        }
        protected override void Dispose(bool disposing)
        {
            prvTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
