/*
 * Collects log lines from any thread and filters them by a static on/off switch and a level
 * threshold. Each formatted line goes to the LogAvailable event, to an in-memory queue and, if
 * enabled, to the console. A background thread started by the constructor drains the queue into
 * size-limited files in the base folder, resuming the highest-numbered existing file and rotating
 * to a new numbered file once the limit is reached. Because the switch is static, a file failure
 * on any instance turns logging off for every instance; after that only the Windows event log
 * receives the failure text. Static helpers flatten inner, loader and fault-detail exceptions into
 * a StringBuilder, while the AddLog overloads write each part as its own entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Solmevel
{
    public class Logger: IDisposable
    {
        /// <summary>
        /// Static and volatile because the writer thread of any instance clears it on a file
        /// failure, which silences every Logger in the process. It is true only when the
        /// EnableLogging app setting equals "true", ignoring case.
        /// </summary>
        private static volatile bool EnableLogging;
        /// <summary>
        /// Threshold read from the LoggingLevel app setting, parsed case-insensitively. A message
        /// passes only when its level is less than or equal to this value, and a missing or
        /// unparsable setting leaves Level1.
        /// </summary>
        private static readonly LoggingLevel LoggingLevel;
        /// <summary>
        /// Recognizes rotated file names: the base name, an underscore, a four-digit group, five
        /// two-digit groups, an optional "---N" whose N is captured as Index, and ".log".
        /// </summary>
        private static readonly Regex FilePattern;
        /// <summary>
        /// Hand-off between the caller threads that enqueue formatted lines and the single writer
        /// thread that dequeues them.
        /// </summary>
        private readonly ConcurrentQueue<string> prvQueue;
        private readonly Thread prvThreadWriteFile;
        private string prvFileName;
        private string prvBaseAddress;
        /// <summary>
        /// Rotation number of the current file. It starts at 1, the constructor raises it to the
        /// highest existing index, and the writer thread increments it on each rotation.
        /// </summary>
        private int prvIndex;
        /// <summary>
        /// Current output path; after construction only the writer thread changes it.
        /// </summary>
        private string prvFullFileName;
        private readonly int prvFileSizeLimit;
        /// <summary>
        /// Keeps the writer loop running until Dispose clears it.
        /// </summary>
        private bool prvContinueThread;
        /// <summary>
        /// Stored already wrapped in angle brackets by the Prefix setter and read on every AddLog;
        /// volatile so caller threads see a new value.
        /// </summary>
        private volatile string prvPrefix;

        static Logger()
        {
            FilePattern = new Regex
                          ("^" + CommonRegex.FileName + @"_\d{4}(_\d{2}){5}(\-\-\-(?<Index>\d+))?\.log$");
            EnableLogging = string.Compare(System.Configuration.ConfigurationManager.AppSettings["EnableLogging"],
                                           "true", 
                                           true) == 0;
            if (!Enum.TryParse(System.Configuration.ConfigurationManager.AppSettings["LoggingLevel"], true, out LoggingLevel))
            {
                LoggingLevel = LoggingLevel.Level1;
            }
        }

        /// <summary>
        /// Flattens obj into "obj: Prop: value..." text, recursing into public, readable,
        /// non-indexed properties and writing nested objects into the same builder. Value types,
        /// strings and StringBuilders are appended via ToString, nulls as "&lt;NULL&gt;", and every
        /// other reference value is expanded again. Only the outermost call returns the text.
        /// </summary>
        private static string GetObjectDetail(object obj, StringBuilder sb=null)
        {
            var ut = obj.GetType();
            var pi = ut.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if(sb==null) sb= new StringBuilder();
            // An empty builder marks the top-level call. Nested calls, and any caller passing a
            // non-empty builder, get "" back and see the output only in the builder.
            var isfirst = sb.Length==0;
            sb.Append(obj).Append(": ");
            foreach (var p in 
                      pi.Where(n => n.CanRead && n.GetIndexParameters().Length==0))
            {
                object pv = p.GetValue(obj, null);
                sb.Append(p.Name)
                  .Append(": ");
                if (pv == null)
                {
                    sb.Append("<NULL>");
                    continue;
                }
                if(p.PropertyType.IsValueType || pv is string || pv is StringBuilder)
                {
                    sb.Append(pv);
                    continue;
                }
                GetObjectDetail(pv, sb);
            }

            string r;
            if(isfirst)
                r=sb.ToString();
            else
                r="";
            return r;
        }

        /// <summary>
        /// Appends header, type, message and trace lines for ee, then recurses for the inner
        /// exception, for each loader exception of a ReflectionTypeLoadException and for the Detail
        /// of a FaultException&lt;T&gt;, so one buffer holds the whole chain. ee must not be null.
        /// </summary>
        public static void AddExceptionLog(StringBuilder buffer, string message, Exception ee)
        {
            buffer.AppendLine(message)
                .Append("Type: ").AppendLine(ee.GetType().ToString())
                .Append("Message: ").AppendLine(ee.Message)
                .Append("Trace: ").AppendLine(ee.StackTrace);
            if(ee.InnerException!=null)
                AddExceptionLog(buffer, "\tInner Exception", ee.InnerException);
            Type t = ee.GetType();
            // Exact type comparison, so a type derived from ReflectionTypeLoadException is not
            // expanded here.
            if (t == typeof(ReflectionTypeLoadException))
            {
                Exception[] ie = ((ReflectionTypeLoadException)ee).LoaderExceptions;
                if (ie != null)
                    for (int i = 0; i < ie.Length; ++i)
                        AddExceptionLog(buffer, "\tLoader Exception [" + i + "]", ie[i]);
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.ServiceModel.FaultException<>))
            {
                PropertyInfo pi = t.GetProperty("Detail");
                object v = pi.GetValue(ee, null);
                // An Exception detail recurses through this overload and an ExceptionDetail
                // through the private overload below. Anything else is written via ToString after
                // a "\tDetail: " line.
                if (v is Exception)
                    AddExceptionLog(buffer,
                                    "\tDetail",
                                    pi.GetValue(ee, null) as Exception);
                else
                    if (v is System.ServiceModel.ExceptionDetail)
                    AddExceptionLog(buffer,
                                    "\tException Detail:",
                                    v as System.ServiceModel.ExceptionDetail);
                else
                        buffer.AppendLine("\tDetail: ")
                              .Append(v);
            }
        }
        /// <summary>
        /// ExceptionDetail holds the fault data as plain values; its chain is followed through
        /// InnerException, which again resolves to this overload.
        /// </summary>
        private static void AddExceptionLog(StringBuilder buffer, string message, System.ServiceModel.ExceptionDetail ee)
        {
            buffer.AppendLine(message)
                .Append("Type: ").AppendLine(ee.GetType().ToString())
                .Append("Message: ").AppendLine(ee.Message)
                .Append("Trace: ").AppendLine(ee.StackTrace);
            if (ee.InnerException != null)
                AddExceptionLog(buffer, "\tInner Exception", ee.InnerException);
        }

        /// <summary>
        /// Fallback sink used by the writer thread when file output fails. It writes log as an
        /// Error entry under a source named after the app domain, first creating that source in the
        /// "SolmevelLogger" log if it does not exist. Any failure is swallowed so the writer thread
        /// can end.
        /// </summary>
        private static void AddEventLog(string log)
        {
            try
            {
                if(!EventLog.SourceExists(AppDomain.CurrentDomain.FriendlyName))
                    EventLog.CreateEventSource(AppDomain.CurrentDomain.FriendlyName, "SolmevelLogger");
                using (EventLog el = new EventLog())
                {
                    el.Source = AppDomain.CurrentDomain.FriendlyName;
                    el.WriteEntry(log, EventLogEntryType.Error);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raised synchronously on the thread calling AddLog with each formatted line, before the
        /// line is queued; exceptions thrown by handlers are swallowed.
        /// </summary>
        public event EventHandler<OnLogAvailableEventArgs> LogAvailable;

        /// <summary>
        /// Uses a size limit of 1048575 bytes per file.
        /// </summary>
        public Logger(string fileName, string baseAddress): this(fileName, baseAddress, 1048575)
        {
        }

        /// <summary>
        /// Chooses the output file and starts the writer thread. baseAddress is joined to fileName
        /// by plain concatenation, so it needs its trailing separator; fileName may carry a folder
        /// part ending in a backslash. Existing logs are resumed: if the folder holds matching
        /// files suffixed ---2 and ---5 plus one with no suffix (index 1), prvIndex becomes 5 and
        /// lines are appended to the ---5 file.
        /// </summary>
        public Logger(string fileName, string baseAddress, int maxsizeoflogfile)
        {
            prvIndex = 1;
            prvFileSizeLimit = maxsizeoflogfile;
            prvBaseAddress=baseAddress;
            prvFileName = fileName;
            // Lists candidates by wildcard and keeps only the leaf name; Directory.GetFiles throws
            // if the folder is missing, so construction then fails.
            List<string> ofiles = System.IO.Directory.GetFiles(prvBaseAddress, fileName + "*.log")
                                                      .Select(n => n.Substring(n.LastIndexOf('\\') + 1))
                                                      .ToList();
            if (ofiles.Count > 0)
            {
                // The second pattern pins the match to the leaf of fileName, ignoring case. A
                // wildcard hit whose name only starts with fileName is dropped, and a file without
                // "---N" counts as index 1.
                var matches = ofiles.Select(n => FilePattern.Match(n))
                                  .Where(n => n.Success
                                              && Regex.IsMatch(n.Value,
                                                               "^" + Regex.Escape(fileName.Substring(fileName.LastIndexOf('\\') + 1)) + @"_\d{4}(_\d{2}){5}(\-\-\-\d+)?\.log$",
                                                               RegexOptions.IgnoreCase))
                                  .Select(n => new
                                  {
                                      match = n.Value,
                                      index = n.Groups["Index"].Success ? int.Parse(n.Groups["Index"].Value) : 1
                                  });

                // matches is a deferred query, so Count, Max and First each run the regexes over
                // the file list again.
                if (matches.Count() > 0)
                {
                    prvIndex = matches.Max(n => n.index);
                    var fname = matches.First(n => n.index == prvIndex).match;
                    prvFullFileName = baseAddress + fileName.Substring(0, fileName.LastIndexOf('\\') + 1) + fname;
                }
                else
                {
                    // No file matched exactly, so a fresh name with the current timestamp and
                    // index 1 is used.
                    prvFullFileName = prvBaseAddress + fileName + DateTime.Now.ToString("_yyyy_MM_dd_hh_mm_ss") + "---1.log";
                }
            }
            else
            {
                prvFullFileName = prvBaseAddress + fileName + DateTime.Now.ToString("_yyyy_MM_dd_hh_mm_ss") + "---1.log";
            }
            WriteToFile = true;
            prvContinueThread = true;
            prvQueue = new ConcurrentQueue<string>();
            // The queue is created before the thread starts because the thread function dequeues
            // from it at once. As a background thread it does not keep the process alive.
            prvThreadWriteFile = new Thread(ThreadFunctionWriteToFileFromQueue);
            prvThreadWriteFile.IsBackground = true;
            prvThreadWriteFile.Start();
        }
        /// <summary>
        /// Uses the app domain's friendly name as the file name and its base directory as the
        /// folder.
        /// </summary>
        public Logger()
            :this(AppDomain.CurrentDomain.FriendlyName)
        {
        }
        public Logger(string fileName)
            : this(fileName, AppDomain.CurrentDomain.BaseDirectory)
        {
        }

        /// <summary>
        /// Removal works because a delegate to the same method on the same instance compares equal.
        /// Each Wire call adds another subscription, so wiring twice logs every unhandled exception
        /// twice.
        /// </summary>
        public void UnwireUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }
        public void WireUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// ExceptionObject is typed object and need not be an Exception, so other objects are
        /// dumped through GetObjectDetail.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if(e.ExceptionObject is Exception)
                AddLog("Application Domain Unhandled Error", e.ExceptionObject as Exception);
            else
                if (e.ExceptionObject == null)
                    AddLog("Application Domain Unhandled Error (ExceptionObject is null)");
                else
                    AddLog("Application Domain Unhandled Error " + GetObjectDetail(e.ExceptionObject));
        }

        /// <summary>
        /// When true, each line is also printed with Console.WriteLine, which adds a second line
        /// break because the message already ends with one.
        /// </summary>
        public bool WriteToStandardOutput { get; set; }

        /// <summary>
        /// Mirrors the Exception overload for a fault's ExceptionDetail, logging each part as its
        /// own timestamped entry at the given level.
        /// </summary>
        private void AddLog(string log, System.ServiceModel.ExceptionDetail ee, LoggingLevel loggingLevel = LoggingLevel.Level1)
        {
            if (EnableLogging)
                if (loggingLevel <= LoggingLevel)
                {
                    AddLog(log, loggingLevel);
                    AddLog("\tType: " + ee.GetType().ToString(), loggingLevel);
                    AddLog("\tMessage: " + ee.Message, loggingLevel);
                    AddLog("\tTrace: " + ee.StackTrace, loggingLevel);
                    if (ee.InnerException != null)
                        AddLog("\tInner Exception", ee.InnerException, loggingLevel);
                }
        }

        /// <summary>
        /// Logs header, type, message and trace as separate entries, then follows the inner
        /// exception, each loader exception and the Detail of a FaultException&lt;T&gt;. The enable
        /// and level checks run here and again inside every nested AddLog call. ee must not be
        /// null.
        /// </summary>
        public void AddLog(string log, Exception ee, LoggingLevel loggingLevel = LoggingLevel.Level1)
        {
            if (EnableLogging)
                if (loggingLevel <= LoggingLevel)
                {
                    AddLog(log, loggingLevel);
                    AddLog("\tType: " + ee.GetType().ToString(), loggingLevel);
                    AddLog("\tMessage: " + ee.Message, loggingLevel);
                    AddLog("\tTrace: " + ee.StackTrace, loggingLevel);
                    if (ee.InnerException != null)
                        AddLog("\tInner Exception", ee.InnerException);
                    Type t = ee.GetType();
                    if (t == typeof (ReflectionTypeLoadException))
                    {
                        Exception[] ie = ((ReflectionTypeLoadException) ee).LoaderExceptions;
                        if (ie != null)
                            for (int i = 0; i < ie.Length; ++i)
                                AddLog("\tLoader Exception [" + i + "]", ie[i], loggingLevel);
                    }
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof (System.ServiceModel.FaultException<>))
                    {
                        PropertyInfo pi = t.GetProperty("Detail");
                        object v = pi.GetValue(ee, null);
                        if (v is Exception)
                            AddLog("\tDetail", 
                                   pi.GetValue(ee, null) as Exception);
                        else
                            if (v is System.ServiceModel.ExceptionDetail)
                            AddLog("\tException Detail:", 
                                       v as System.ServiceModel.ExceptionDetail);
                        else
                                AddLog("\tDetail Type: " + v.GetType().ToString(), loggingLevel);
                    }
                }
        }

        /// <summary>
        /// Logs the message, and the exception when one is given, at the Error level, then each
        /// public property of details as its own line.
        /// </summary>
        public void AddError(Exception exception, string message, object details)
        {
            if (exception == null)
                AddLog(message, LoggingLevel.Error);
            else
                AddLog(message, exception, LoggingLevel.Error);
            // Only the top level of details is listed, each value via its ToString. details must
            // have no public indexer, since GetValue is called without index arguments.
            if (details != null)
                foreach (var p in details.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    AddLog("\t" + p.Name + ": " + p.GetValue(details, null), LoggingLevel.Error);
        }

        /// <summary>
        /// Formats the line and hands it in turn to the event, the file queue and the console. A
        /// failure in any sink is swallowed, so it neither stops the others nor reaches the caller.
        /// Example: with Prefix "db" and log "start", the line is the timestamp, ":
        /// &lt;db&gt;start" and a line break.
        /// </summary>
        public void AddLog(string log, LoggingLevel loggingLevel = LoggingLevel.Level1)
        {
            if (EnableLogging)
                if (loggingLevel <= LoggingLevel)
                {
                    var msg = string.Format("{0:yyyy-MM-dd HH:mm:ss}: {1}{2}{3}",
                                            DateTime.Now,
                                            prvPrefix,
                                            log,
                                            Environment.NewLine);
                    try
                    {
                        // Copying the delegate first keeps a handler removed on another thread
                        // from making the null check and the call see different values.
                        var evnt = LogAvailable;
                        if (evnt != null)
                            evnt.Invoke(this, 
                                        new OnLogAvailableEventArgs(msg, 
                                                                    loggingLevel));
                    }
                    catch
                    {
                    }

                    // Only enqueues; the writer thread does the file I/O, so AddLog does not wait
                    // on the disk.
                    if (WriteToFile)
                        try
                        {
                            prvQueue.Enqueue(msg);
                        }
                        catch
                        {
                        }

                    if (WriteToStandardOutput)
                        try
                        {
                            Console.WriteLine(msg);
                        }
                        catch
                        {

                        }
                }
        }

        

        /// <summary>
        /// Writer loop run on the dedicated thread. Each pass drains the queue, lazily opening the
        /// current file in append mode as UTF-8, writing each line and rotating at the size limit;
        /// once the queue runs dry the file is closed and is reopened for the next batch. An
        /// unrecoverable error disables logging process-wide, reports to the event log and ends the
        /// thread, after which queued lines are no longer written.
        /// </summary>
        private void ThreadFunctionWriteToFileFromQueue()
        {
            string log;
            System.IO.StreamWriter sw = null;
            do
            {
                bool blnOpened=false;
                while (prvQueue.TryDequeue(out log))
                {
                    if (sw == null)
                    {
                        // IOException is retried: counter is tested at 3, 2, 1 and 0, so the
                        // fourth consecutive failure gives up after three 100 ms waits.
                        int counter = 3;
                        bool cont = true;
                        while (cont)
                        {
                            try
                            {
                                sw = new System.IO.StreamWriter(prvFullFileName,
                                                                true, 
                                                                Encoding.UTF8);
                                cont = false;
                            }
                            catch(IOException eie)
                            {
                                if (counter-- == 0)
                                {
                                    Logger.EnableLogging = false;
                                    AddEventLog("Solmevel.Logger Exception: " +
                                                eie.Message);
                                    return;
                                }
                                else
                                    Thread.Sleep(100);
                            }
                            catch(Exception ee)
                            {
                                Logger.EnableLogging = false;
                                AddEventLog("Solmevel.Logger Exception: " +
                                            ee.Message);
                                return;
                            }
                        }
                    }
                    try
                    {
                        sw.Write(log);
                    }
                    catch (Exception e)
                    {
                        Logger.EnableLogging = false;
                        AddEventLog("Solmevel.Logger Exception: " + 
                                    e.Message);
                        return;
                    }
                    // Below the limit the file stays open for the next line.
                    if(sw.BaseStream.Length < prvFileSizeLimit)
                    {
                        blnOpened=true;
                        continue;
                    }
                    // Limit reached: close the file, bump the index and build the next name from
                    // the current time, so each rotated file gets a new timestamp and the next
                    // ---N. With index 5, the line that brings the stream to 1048575 bytes or more
                    // closes the ---5 file, and the next line opens a ---6 file.
                    sw.Flush();
                    sw.Close();
                    ++prvIndex;
                    prvFullFileName = string.Format("{0}{1}{2:_yyyy_MM_dd_hh_mm_ss}---{3}.log",
                                                      prvBaseAddress,
                                                      prvFileName,
                                                      DateTime.Now,
                                                      prvIndex);
                    sw = null;
                    blnOpened=false;
                }

                // Queue empty: close the file so its content reaches disk and the file is not held
                // open while idle.
                if (blnOpened && sw != null)
                {
                    sw.Flush();
                    sw.Close();
                    sw = null;
                }
                // Polls instead of blocking: SpinWait spins and then yields while the queue is
                // empty, and stops once Dispose clears the flag, which also ends the outer loop.
                SpinWait sp = new SpinWait();
                while (prvQueue.IsEmpty&&prvContinueThread)
                {
                    sp.SpinOnce();
                }
            } while (prvContinueThread);
        }

        #region IDisposable Members

        /// <summary>
        /// Only signals the writer loop to stop. The barrier makes the cleared flag visible to the
        /// writer thread, which this method does not wait for.
        /// </summary>
        public void Dispose()
        {
            prvContinueThread=false;
            Thread.MemoryBarrier();
        }

        #endregion

        /// <summary>
        /// Set true by the constructor. When false, lines are not queued, though the writer thread
        /// keeps running.
        /// </summary>
        public bool WriteToFile { get; set; }
        /// <summary>
        /// Write-only: a non-empty value v is stored as "&lt;v&gt;", while null or empty clears the
        /// prefix. The barrier publishes the new value before the next AddLog.
        /// </summary>
        public string Prefix
        {
            set
            {
                prvPrefix = string.IsNullOrEmpty(value) ? "" : ("<" + value + ">");
                Thread.MemoryBarrier();
            }
        }
    }
}
