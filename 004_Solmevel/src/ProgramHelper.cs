using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Solmevel.ServiceModel;

namespace Solmevel
{
    public static class ProgramHelper
    {
        /// <summary>
        /// The mutex is kept in a static field so its named handle stays open for the life of the
        /// process; held only in a local, it could be finalized and free the name for a later copy.
        /// </summary>
        private static Mutex Mutex;
        private static InterComm InterComm;
        /// <summary>
        /// Handlers added before the pipe host exists are parked here and attached when
        /// CheckForSingleInstanceAndNotify creates the host.
        /// </summary>
        private static EventHandler<OnNotifyEventArgs> NotifyHandler;

        /// <summary>
        /// Check the process is running with Administrator authority or not
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            WindowsIdentity Identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal Principal = new WindowsPrincipal(Identity);
            return Principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Check the process is running with Administrator authority or not,
        /// if not run this process with Administrator authority with the same arguements at the end of received arguements.
        /// </summary>
        /// <param name="args"> arguments array that passed to application, if null Calling application command line arguments used.</param>
        /// <param name="appendArgs"> arguments that append to and passed argumnets.</param>
        public static bool CheckAndRerunInAdmin(string[] args = null, params string[] appendArgs)
        {
            bool IsAdmin = IsAdministrator();
            if (!IsAdmin)
            {
                // appendArgs go after args, and only when a relaunch is needed; with null or empty
                // args they become the whole list. Example: args {"/a"} and appendArgs {"/b","/c"}
                // give {"/a","/b","/c"}.
                if (appendArgs.Length > 0)
                {
                    if (args == null || args.Length == 0)
                        args = appendArgs;
                    else
                    {
                        string[] newArgs = new string[args.Length + appendArgs.Length];
                        System.Array.Copy(args, newArgs, args.Length);
                        System.Array.Copy(appendArgs, 0, newArgs, args.Length, appendArgs.Length);
                        args = newArgs;
                    }
                }

                var exeName = Process.GetCurrentProcess().MainModule.FileName;
                var arg = new StringBuilder();
                if (args != null)
                {
                    foreach (var item in args)
                    {
                        // Each argument is added with one leading space, quoted when it needs it.
                        arg.Append(" ").Append(QuoteArgument(item));
                    }
                }
                ProcessStartInfo startInfo = new ProcessStartInfo(exeName, arg.ToString());
                // The "runas" verb makes Windows ask for elevation before starting the copy.
                startInfo.Verb = "runas";
                try
                {
                    // A refused prompt or failed start is swallowed here.
                    Process.Start(startInfo);
                }
                catch (Exception ex)
                { }
            }
            // Returns the rights of this process, not whether the elevated copy started.
            return IsAdmin;
        }

        private static string QuoteArgument(string value)
        {
            if (value.Length > 0 && value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return value;
            // Backslashes before a quote or at the end are doubled, and quotes are escaped.
            var escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Check for single instnce of program
        /// </summary>
        /// <param name="key">string key for defining mutx, that have to compatible with program.</param>
        /// <returns>true if it is a first instance and false if there is another instance of the program</returns>
        public static bool CheckForSingleInstance(string key)
        {
            bool createdNew;
            // With initiallyOwned true this process owns the mutex; createdNew is false when the
            // name already existed.
            Mutex = new Mutex(true, key, out createdNew);
            return createdNew;
        }

        /// <summary>
        /// Raised in the first instance when another instance of the program notifies it.
        /// </summary>
        public static event EventHandler<OnNotifyEventArgs> OnNotifyNewInstance
        {
            // Subscribing works in either order: before the host exists handlers are stored,
            // afterwards they go straight to the host.
            add
            {
                if (InterComm == null) NotifyHandler += value;
                else InterComm.OnNotify += value;
            }
            remove
            {
                if (InterComm == null) NotifyHandler -= value;
                else InterComm.OnNotify -= value;
            }
        }

        /// <summary>
        /// Check for single instnce of program
        /// notify first process if they listen to event.
        /// </summary>
        /// <param name="key">string key for defining mutx, that have to compatible with program.</param>
        /// <param name="onNeedToNotify">a faction to return information that passed to first process.</param>
        /// <returns>true if it is a first instance and false if there is another instance of the program</returns>
        public static bool CheckForSingleInstanceAndNotify(string key, Func<string> onNeedToNotify = null)
        {
            Exception NotifyException;
            return CheckForSingleInstanceAndNotify(key, out NotifyException, onNeedToNotify);
        }

        /// <summary>
        /// Check for single instnce of program
        /// notify first process if they listen to event.
        /// </summary>
        /// <param name="key">string key for defining mutx, that have to compatible with program.</param>
        /// <param name="notifyException"> Exception that raised while trying to notify first instance.</param>
        /// <param name="onNeedToNotify"> a faction to return information that passed to first process.</param>
        /// <returns>true if it is a first instance and false if there is another instance of the program</returns>
        public static bool CheckForSingleInstanceAndNotify(string key, out Exception notifyException, Func<string> onNeedToNotify = null)
        {
            notifyException = null;
            bool createdNew;
            Mutex = new Mutex(true, key, out createdNew);


            if (createdNew)
            {
                // Only the first instance hosts the pipe named by key; later copies connect to the
                // same name as clients.
                InterComm = new InterComm(true, key);
                // Handlers are attached before Open so a call arriving right after opening finds
                // them.
                if (NotifyHandler != null)
                    InterComm.OnNotify += NotifyHandler;

                InterComm.Open();
            }
            else
            {
                InterComm client = new InterComm(false, key);
                try
                {
                    // onNeedToNotify runs only in a later copy; without it null is sent. A failure
                    // to reach the host is handed back through notifyException, not thrown.
                    client.Notify(onNeedToNotify != null ? onNeedToNotify() : null);
                }
                catch (Exception NotifyException)
                {
                    notifyException = NotifyException;
                }

                // Errors while closing are ignored because the result is already decided.
                try
                {
                    ((WcfClientBase<IInterComm, NetNamedPipeBinding>)client).Close();
                }
                catch
                { }
            }

            return createdNew;
        }

        /// <summary>
        /// Check for single instnce of program
        /// </summary>
        /// <param name="key">string key for defining mutx, that have to compatible with program.</param>
        /// <returns>true if it is a first instance and false if there is another instance of the program</returns>
        public static bool CheckForSingleInstance(string key, out Mutex mutex)
        {
            bool Result = CheckForSingleInstance(key);
            mutex = Mutex;
            return Result;
        }

        /// <summary>
        /// Runs the CommandLine processors on the entry point for the switches in args. Returns 0
        /// when done, 1001 with no entry point, or the first positive code a processor returns,
        /// which stops the rest.
        /// </summary>
        public static int ProcessArguments(string[] args, StringBuilder output, Action<ICommandLineProcessor, int, RequireValuesEventArgs> requireValues = null)
        {
            if (args.Length == 0)
                return 0;

            var Entry = System.Reflection.Assembly.GetEntryAssembly().EntryPoint;

            if (Entry == null)
            {
                output.Append("No Entry Point Found.");
                return 1001;
            }

            var Attributes = Entry.GetCustomAttributes(typeof(CommandLineAttribute), false)
                                .Cast<CommandLineAttribute>()
                                .OrderBy(n => n.Order)
                                .ToList();

            // A command claimed by two different processor instances throws; one instance listing
            // it twice does not.
            var DuplicateCommad = Attributes.SelectMany(n => n.ProcessorInstance.QualifiedCommands.Select(m => new { n.ProcessorInstance, Command = m }))
                .GroupBy(n => n.Command)
                .Where(n => n.GroupBy(m => m.ProcessorInstance).Count() > 1)
                .ToList();

            if (DuplicateCommad.Count > 0)
                throw new InvalidOperationException("Duplicate Command '" + DuplicateCommad[0].Key + "'");

            // Escapes are applied before splitting on ':' and decoded after it, '%' first so the
            // new escapes are not escaped again. Only arguments starting with '/' count, and
            // values are lowercased too. Example: "/Path:C\:\x" becomes key "path", value "c:\x".
            var cmds = args.Where(n => n != "")
                .Select(n => n.Replace("%", "%" + ((int)'%').ToString("X2")).Replace("\\:", "%" + ((int)':').ToString("X2")).Replace("\\/", "%" + ((int)'/').ToString("X2")))
                .Where(n => n[0] == '/')
                .Select(n => n.Substring(1).ToLower())
                .ToList();

            // Help is printed and returned before any processor or admin check runs.
            if (cmds.Any(n => n == "?" || n == "help"))
            {
                output.Append("/? or /help help\r\n");
                Attributes.Aggregate(output, (s, p) => s.Append(p.ProcessorInstance.HelpString).Append("\r\n"));
                return 0;
            }

            // Only the first two parts are kept, so "a:b:c" gives key "a", value "b"; a switch
            // with no ':' gets a null value, and a repeated switch makes ToDictionary throw.
            var Parameters = cmds.Select(n => n.Split(':').Select(m =>
            {
                for (Match MatchItems = Regex.Match(m, @"\%([0-9A-Fa-f]{2})"); MatchItems.Success; MatchItems = MatchItems.NextMatch())
                {
                    m = m.Replace(MatchItems.Value, ((char)int.Parse(MatchItems.Groups[1].Value, System.Globalization.NumberStyles.HexNumber)).ToString());
                }
                return m;
            }).ToArray()).ToDictionary(n => n[0], m => m.Length > 1 ? m[1] : null);


            var AppliedCmd = new List<Tuple<CommandLineAttribute, string>>();
            // Processors are taken in Order; each takes the value of one of its commands present,
            // and all its commands are removed so later attributes cannot use them. Switches
            // nobody claims are ignored.
            foreach (var att in Attributes)
            {
                var used = Parameters.Keys.Where(n => att.ProcessorInstance.QualifiedCommands.Any(m => m == n)).ToList();
                if (used.Count > 0)
                {
                    AppliedCmd.Add(Tuple.Create(att, Parameters[used[0]]));
                }
                foreach (var item in used)
                {
                    Parameters.Remove(item);
                }
            }


            // If any chosen processor needs admin and this process lacks it, the full original
            // args are relaunched elevated and no processor runs here.
            if (AppliedCmd.Any(n => n.Item1.ProcessorInstance.IsAdminRequired))
            {
                if (!CheckAndRerunInAdmin(args))
                {
                    return 0;
                }
            }

            int res = 0;
            foreach (Tuple<CommandLineAttribute, string> item in AppliedCmd)
            {
                // Value requests are forwarded to the caller tagged with this attribute's Order;
                // with no callback they go unanswered.
                item.Item1.ProcessorInstance.RequireValues += new RequireValuesEventHandler((sender, e) =>
                {
                    if (requireValues != null)
                        requireValues(sender, item.Item1.Order, e);
                });
                res = item.Item1.ProcessorInstance.Process(item.Item2, output, item.Item1.ErrorBaseCode);
                if (res > 0)
                    break;
            }

            return res;
        }

        /// <summary>
        /// Calls action until it returns false, at least once.
        /// </summary>
        public static void RunRepetitive(Func<bool> action)
        {
            while (action())
            { }
        }


    }
}
