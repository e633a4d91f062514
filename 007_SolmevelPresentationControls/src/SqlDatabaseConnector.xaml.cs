/*
 * A WPF user control that edits a SQL Server connection string through separate fields and keeps
 * them in step with its ConnectionString dependency property. The fields live in a ViewModel that
 * is the DataContext of uxContainer. Each view model change or password change rebuilds
 * ConnectionString, and an outside write to ConnectionString is parsed back into the fields;
 * prvSelfChange stops the two directions from feeding each other. The buttons list servers, list
 * databases or test a connection on thread-pool threads, then return through the Dispatcher before
 * touching the view model or reporting through OnMessage and OnLogAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data;
using System.Threading;
using System.ComponentModel;
using Solmevel.Presentation.Controls.Properties;

namespace Solmevel.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for SqlDatabaseConnector.xaml
    /// </summary>
    public partial class SqlDatabaseConnector : UserControl
    {
        #region Fields

        /// <summary>
        /// ConnectionString is the control's bindable output; the static constructor registers it
        /// last, with its own metadata, after the label, tooltip and message properties.
        /// </summary>
        public static readonly DependencyProperty ConnectionStringProperty;
        /// <summary>
        /// Labels, tooltips and messages are dependency properties so a host can bind or restyle
        /// them; their defaults come from Properties.Resources in the static constructor.
        /// </summary>
        public static readonly DependencyProperty ServerNameLableProperty;
        public static readonly DependencyProperty AuthenticationTypeLableProperty;
        public static readonly DependencyProperty WindowsLableProperty;
        public static readonly DependencyProperty SqlServerLableProperty;
        public static readonly DependencyProperty UserNameLableProperty;
        public static readonly DependencyProperty PasswordLableProperty;
        public static readonly DependencyProperty DatabaseLableProperty;
        public static readonly DependencyProperty InvalidServerNameErrorMessageProperty;
        public static readonly DependencyProperty InvalidDatabaseNameErrorMessageProperty;
        public static readonly DependencyProperty InvalidUserNameErrorMessageProperty;
        public static readonly DependencyProperty ConnectionSuccessMessageProperty;
        public static readonly DependencyProperty ConnectionFailedMessageProperty;
        public static readonly DependencyProperty WaitMessageProperty;
        public static readonly DependencyProperty QueryDatabaseFailedMessageProperty;
        /// <summary>
        /// Message and IsError hold the last status written by OnMessage; they are registered
        /// without metadata, so they start as null and false.
        /// </summary>
        public static readonly DependencyProperty MessageProperty;
        public static readonly DependencyProperty RefreshServerToolTipProperty;
        public static readonly DependencyProperty ConnectionTestToolTipProperty;
        public static readonly DependencyProperty RefreshDatabaseToolTipProperty;
        /// <summary>
        /// When Logger is set it receives all log text, and the LogAvailable event is not raised.
        /// </summary>
        public static readonly DependencyProperty LoggerProperty;
        public static readonly DependencyProperty IsErrorProperty;
        #endregion
        #region Fields
        /// <summary>
        /// Created once in the constructor and never replaced; it holds every field except the
        /// password, which stays in uxPasswordBox.
        /// </summary>
        private ViewModel prvViewModel;
        /// <summary>
        /// True only while the control itself writes ConnectionString, so
        /// ConnectionStringPropertyChanged does not parse the control's own output back into the
        /// fields.
        /// </summary>
        private bool prvSelfChange;
        #endregion

        #region Constructor

        static SqlDatabaseConnector()
        {
            ServerNameLableProperty = DependencyProperty.Register("ServerNameLable", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.ServerName));
            AuthenticationTypeLableProperty = DependencyProperty.Register("AuthenticationTypeLable", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.AuthenticationType));
            WindowsLableProperty = DependencyProperty.Register("WindowsLable", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.Windows));
            SqlServerLableProperty = DependencyProperty.Register("SqlServerLable", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.SqlServer));
            UserNameLableProperty = DependencyProperty.Register("UserNameLable", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.UserName));
            PasswordLableProperty = DependencyProperty.Register("PasswordLable", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.Password));
            DatabaseLableProperty = DependencyProperty.Register("DatabaseLable", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.Database));
            InvalidServerNameErrorMessageProperty = DependencyProperty.Register("InvalidServerNameErrorMessage", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.InvalidServerName));
            InvalidDatabaseNameErrorMessageProperty = DependencyProperty.Register("InvalidDatabaseNameErrorMessage", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.InvalidDatabaseName));
            InvalidUserNameErrorMessageProperty = DependencyProperty.Register("InvalidUserNameErrorMessage", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.InvalidUserName));  
            ConnectionSuccessMessageProperty = DependencyProperty.Register("ConnectionSuccessMessage", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.ConnectionSuccess));
            ConnectionFailedMessageProperty = DependencyProperty.Register("ConnectionFailedMessage", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.ConnectionFailed));
            WaitMessageProperty = DependencyProperty.Register("WaitMessage", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.WaitMessage));
            QueryDatabaseFailedMessageProperty = DependencyProperty.Register("QueryDatabaseFailedMessage", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.QueryDatabaseFailed));
            MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(SqlDatabaseConnector), null);
            RefreshServerToolTipProperty = DependencyProperty.Register("RefreshServerToolTip", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.RefreshServerToolTip));
            ConnectionTestToolTipProperty = DependencyProperty.Register("ConnectionTestToolTip", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.ConnectionTestToolTip));
            RefreshDatabaseToolTipProperty = DependencyProperty.Register("RefreshDatabaseToolTip", typeof(string), typeof(SqlDatabaseConnector), new PropertyMetadata(Properties.Resources.RefreshDatabaseToolTip));
            LoggerProperty = DependencyProperty.Register("Logger", typeof(Logger), typeof(SqlDatabaseConnector), null);
            IsErrorProperty = DependencyProperty.Register("IsError", typeof(bool), typeof(SqlDatabaseConnector), null);
            
            
            // BindsTwoWayByDefault lets a host binding receive rebuilt strings without declaring
            // Mode=TwoWay. WPF does not run the changed callback for a default value, so at start
            // the fields keep the ViewModel constructor's values, which describe this same default
            // string.
            FrameworkPropertyMetadata metaData = new FrameworkPropertyMetadata();
            metaData.BindsTwoWayByDefault = true;
            metaData.DefaultValue = "Data Source=localhost;Initial Catalog=Database;Integrated Security=True";
            metaData.DefaultUpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            metaData.PropertyChangedCallback = new PropertyChangedCallback(ConnectionStringPropertyChanged);
            ConnectionStringProperty = DependencyProperty.Register("ConnectionString", typeof(string), typeof(SqlDatabaseConnector),
                metaData);
        }

        /// <summary>
        /// Splits an outside connection string into the view model fields. For "Data
        /// Source=srv;Initial Catalog=Db;User ID=sa;Password=p" it sets ServerName "srv",
        /// DatabaseName "Db", IsWindowsAuthentication false, UserName "sa" and the password box
        /// "p".
        /// </summary>
        private static void ConnectionStringPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SqlDatabaseConnector _SqlDatabaseConnector = d as SqlDatabaseConnector;
            // Skipped while prvSelfChange is set, because the string then came from the fields
            // themselves and parsing it again would feed a rebuilt value back into them.
            if (!_SqlDatabaseConnector.prvSelfChange)
            {
                string connectingString = e.NewValue as string;
                if (connectingString != null)
                {
                    // A key is recognised only when it starts its segment, in any letter case. If
                    // a key repeats, FirstOrDefault keeps the first occurrence, and an empty
                    // segment left by a trailing ';' matches no key.
                    string[] parts = connectingString.Split(new char[] { ';' });
                    _SqlDatabaseConnector.prvViewModel.DisablePropertyChanged();
                    string dataSourcePart = parts.FirstOrDefault(n => n.ToLower().IndexOf("data source") == 0);
                    string databaseNamePart = parts.FirstOrDefault(n => n.ToLower().IndexOf("initial catalog") == 0);
                    string integratedSecurityPart = parts.FirstOrDefault(n => n.ToLower().IndexOf("integrated security") == 0);
                    string userNamePart = parts.FirstOrDefault(n => n.ToLower().IndexOf("user id") == 0);
                    string passwordPart = parts.FirstOrDefault(n => n.ToLower().IndexOf("password") == 0);
                    // A missing key clears its field instead of keeping the old value, so a string
                    // without Initial Catalog leaves DatabaseName empty.
                    if (dataSourcePart == null)
                    {
                        _SqlDatabaseConnector.prvViewModel.ServerName = "";
                    }
                    else
                    {
                        // Only the text between the first '=' and any next '=' is taken; "Data
                        // Source=srv" gives "srv".
                        _SqlDatabaseConnector.prvViewModel.ServerName = dataSourcePart.Split(new char[] { '=' })[1];
                    }
                    if (databaseNamePart == null)
                    {
                        _SqlDatabaseConnector.prvViewModel.DatabaseName = "";
                    }
                    else
                    {
                        _SqlDatabaseConnector.prvViewModel.DatabaseName = databaseNamePart.Split(new char[] { '=' })[1];
                    }
                    // With no Integrated Security segment, the string is read as SQL Server
                    // authentication, with user name and password taken from their own segments.
                    if (integratedSecurityPart == null)
                    {
                        _SqlDatabaseConnector.prvViewModel.IsWindowsAuthentication = false;
                        if (userNamePart == null)
                        {
                            _SqlDatabaseConnector.prvViewModel.UserName = "";
                        }
                        else
                        {
                            _SqlDatabaseConnector.prvViewModel.UserName = userNamePart.Split(new char[] { '=' })[1];
                        }
                        if (passwordPart == null)
                        {
                            // The password has no view model field, so it is written straight into
                            // the password box, after every other field has been set.
                            _SqlDatabaseConnector.uxPasswordBox.Password = "";
                        }
                        else
                        {
                            _SqlDatabaseConnector.uxPasswordBox.Password = passwordPart.Split(new char[] { '=' })[1];
                        }

                    }
                    else
                    {
                        // Read as SqlClient reads it, so "True", "Yes" and "SSPI" all mean Windows
                        // authentication. When Integrated Security is present, User ID and
                        // Password are ignored and the password box is left unchanged.
                        _SqlDatabaseConnector.prvViewModel.IsWindowsAuthentication = new SqlConnectionStringBuilder(integratedSecurityPart).IntegratedSecurity;
                    }
                    _SqlDatabaseConnector.prvViewModel.EnablePropertyChanged();
                }
            }
        }


        /// <summary>
        /// InitializeComponent must run first because it creates uxContainer and uxPasswordBox.
        /// Subscribing after the ViewModel is built means its constructor defaults do not trigger a
        /// rebuild of ConnectionString.
        /// </summary>
        public SqlDatabaseConnector()
        {
            this.InitializeComponent();
            this.prvViewModel = new ViewModel();
            this.prvViewModel.PropertyChanged += new PropertyChangedEventHandler(prvViewModel_PropertyChanged);
            uxContainer.DataContext = this.prvViewModel;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by OnLogAvailable only while Logger is null.
        /// </summary>
        public event EventHandler<LogAvailableEventArgs> LogAvailable;

        /// <summary>
        /// Raised on every OnMessage call, always on the UI thread, after Message and IsError have
        /// been updated.
        /// </summary>
        public event EventHandler<MessageAvailableEventArgs> MessageAvailable;

        #endregion

        #region Properties

        /// <summary>
        /// Message, Logger and IsError are runtime state, so Browsable(false) hides them from the
        /// designer's property grid.
        /// </summary>
        [Browsable(false)]
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Holds an empty string whenever the fields fail Validate(false, false), for example when
        /// the database name is blank.
        /// </summary>
        [Category("Connection String")]
        public string ConnectionString
        {
            get { return (string)GetValue(ConnectionStringProperty); }
            set { SetValue(ConnectionStringProperty, value); }
        }

        [Category("Lables")]
        public string ServerNameLable
        {
            get { return (string)GetValue(ServerNameLableProperty); }
            set { SetValue(ServerNameLableProperty, value); }
        }

        [Category("Lables")]
        public string AuthenticationTypeLable
        {
            get { return (string)GetValue(AuthenticationTypeLableProperty); }
            set { SetValue(AuthenticationTypeLableProperty, value); }
        }

        [Category("Lables")]
        public string WindowsLable
        {
            get { return (string)GetValue(WindowsLableProperty); }
            set { SetValue(WindowsLableProperty, value); }
        }

        [Category("Lables")]
        public string SqlServerLable
        {
            get { return (string)GetValue(SqlServerLableProperty); }
            set { SetValue(SqlServerLableProperty, value); }
        }

        [Category("Lables")]
        public string UserNameLable
        {
            get { return (string)GetValue(UserNameLableProperty); }
            set { SetValue(UserNameLableProperty, value); }
        }

        [Category("Lables")]
        public string PasswordLable
        {
            get { return (string)GetValue(PasswordLableProperty); }
            set { SetValue(PasswordLableProperty, value); }
        }

        [Category("Lables")]
        public string DatabaseLable
        {
            get { return (string)GetValue(DatabaseLableProperty); }
            set { SetValue(DatabaseLableProperty, value); }
        }

        [Category("Message And Errors")]
        public string InvalidServerNameErrorMessage
        {
            get { return (string)GetValue(InvalidServerNameErrorMessageProperty); }
            set { SetValue(InvalidServerNameErrorMessageProperty, value); }
        }

        [Category("Message And Errors")]
        public string InvalidDatabaseNameErrorMessage
        {
            get { return (string)GetValue(InvalidDatabaseNameErrorMessageProperty); }
            set { SetValue(InvalidDatabaseNameErrorMessageProperty, value); }
        }

        [Category("Message And Errors")]
        public string InvalidUserNameErrorMessage
        {
            get { return (string)GetValue(InvalidUserNameErrorMessageProperty); }
            set { SetValue(InvalidUserNameErrorMessageProperty, value); }
        }

        [Category("Message And Errors")]
        public string ConnectionSuccessMessage
        {
            get { return (string)GetValue(ConnectionSuccessMessageProperty); }
            set { SetValue(ConnectionSuccessMessageProperty, value); }
        }

        [Category("Message And Errors")]
        public string ConnectionFailedMessage
        {
            get { return (string)GetValue(ConnectionFailedMessageProperty); }
            set { SetValue(ConnectionFailedMessageProperty, value); }
        }

        [Category("Message And Errors")]
        public string QueryDatabaseFailedMessage
        {
            get { return (string)GetValue(QueryDatabaseFailedMessageProperty); }
            set { SetValue(QueryDatabaseFailedMessageProperty, value); }
        }

        [Category("Message And Errors")]
        public string WaitMessage
        {
            get { return (string)GetValue(WaitMessageProperty); }
            set { SetValue(WaitMessageProperty, value); }
        }

        [Category("Lables")]
        public string RefreshServerToolTip
        {
            get { return (string)GetValue(RefreshServerToolTipProperty); }
            set { SetValue(RefreshServerToolTipProperty, value); }
        }

        [Category("Lables")]
        public string RefreshDatabaseToolTip
        {
            get { return (string)GetValue(RefreshDatabaseToolTipProperty); }
            set { SetValue(RefreshDatabaseToolTipProperty, value); }
        }

        [Category("Lables")]
        public string ConnectionTestToolTip
        {
            get { return (string)GetValue(ConnectionTestToolTipProperty); }
            set { SetValue(ConnectionTestToolTipProperty, value); }
        }

        [Browsable(false)]
        public Logger Logger
        {
            get { return (Logger)GetValue(LoggerProperty); }
            set { SetValue(LoggerProperty, value); }
        }

        [Browsable(false)]
        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The handler ignores PropertyName, so any view model change rebuilds ConnectionString,
        /// including IsNotInProcess, Servers and Databases. Pressing a refresh button, which sets
        /// IsNotInProcess to false, therefore rewrites the string too.
        /// </summary>
        private void prvViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Set before writing and cleared afterwards so the ConnectionString callback ignores
            // this write.
            this.prvSelfChange = true;
            if (Validate(false,false))
            {
                ConnectionString = this.prvViewModel.GetConnectionString(uxPasswordBox.Password,false);
            }
            else
            {
                ConnectionString = "";
            }
            this.prvSelfChange = false;
        }

        /// <summary>
        /// Lists the SQL Server instances visible on the network and fills the view model's
        /// Servers. IsNotInProcess stays false from the click until the results are applied on the
        /// UI thread.
        /// </summary>
        private void uxQuerySqlServers_Click(object sender, RoutedEventArgs e)
        {
            this.prvViewModel.IsNotInProcess = false;
            OnMessage(this.WaitMessage, false);
            // GetDataSources blocks while it searches the network, so it runs on a pool thread to
            // keep the UI responsive.
            System.Threading.ThreadPool.QueueUserWorkItem(n =>
            {
                DataTable servers = SqlDataSourceEnumerator.Instance.GetDataSources();
                 // The view model and the Message property belong to the UI thread, so the table
                 // is handed back through BeginInvoke and turned into DatabaseServer objects
                 // there.
                 this.Dispatcher.BeginInvoke(new Action<DataTable>(t =>
                 {
                     this.prvViewModel.Servers = (from DataRow q in t.Rows
                                                  select new DatabaseServer()
                                                  {
                                                      // These are the column names in the table
                                                      // SqlDataSourceEnumerator returns; a DBNull
                                                      // InstanceName becomes null, so FullText and
                                                      // ToString leave out the instance part.
                                                      MachineName = q["ServerName"].ToString(),
                                                      InstanceName = Convert.IsDBNull(q["InstanceName"]) ? null : q["InstanceName"].ToString(),
                                                      Version = q["Version"].ToString()
                                                  }).ToList();
                     this.prvViewModel.IsNotInProcess = true;
                     // An empty, non-error message clears the wait text shown at the start.
                     OnMessage("", false );
                 }), servers);
            });
        }

        /// <summary>
        /// Checks every rule without stopping at the first failure. When sendMessage is true each
        /// failure sends its own message, so Message ends up holding the last one: with an empty
        /// server and an empty user name under SQL authentication, it ends as
        /// InvalidUserNameErrorMessage. forMetadata skips the database name check, and the password
        /// is never checked.
        /// </summary>
        private bool Validate(bool sendMessage, bool forMetadata)
        {
            bool result = true;
            if (string.IsNullOrEmpty(this.prvViewModel.ServerName))
            {
                result = false;
                if (sendMessage)
                {
                    OnMessage(this.InvalidServerNameErrorMessage, true);
                }
            }
            if (!forMetadata)
            {
                if (string.IsNullOrEmpty(this.prvViewModel.DatabaseName))
                {
                    result = false;
                    if (sendMessage)
                    {
                        OnMessage(this.InvalidDatabaseNameErrorMessage, true);
                    }
                }
            }
            if (!this.prvViewModel.IsWindowsAuthentication)
            {
                if (string.IsNullOrEmpty(this.prvViewModel.UserName))
                {
                    result = false;
                    if (sendMessage)
                    {
                        OnMessage(this.InvalidUserNameErrorMessage, true);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the databases on the chosen server into the view model's Databases, using a
        /// connection string without a database, so the database name need not be valid yet.
        /// </summary>
        private void uxQueryDatabasesButton_Click(object sender, RoutedEventArgs e)
        {
            if (Validate(true, true))
            {
                this.prvViewModel.IsNotInProcess = false;
                OnMessage(this.WaitMessage, false);
                // Built without Initial Catalog, so the connection opens in the login's default
                // database. The password box is read here, on the UI thread that owns it.
                string connectionString = this.prvViewModel.GetConnectionString(uxPasswordBox.Password, true);
                // The connection is opened and queried on a pool thread; every result or failure
                // returns to the UI thread through BeginInvoke.
                System.Threading.ThreadPool.QueueUserWorkItem(n =>
                {
                    SqlConnection connection = new SqlConnection(connectionString);
                    try
                    {
                        connection.Open();
                    }
                    catch(Exception ex)
                    {
                        // The password is masked before the connection string goes into the log
                        // text.
                        SqlConnectionStringBuilder logConnectionString = new SqlConnectionStringBuilder(connection.ConnectionString);
                        if (!string.IsNullOrEmpty(logConnectionString.Password))
                        {
                            logConnectionString.Password = "*****";
                        }
                        // Runs on the UI thread: it reports the failure, re-enables the controls
                        // and hands the masked string and error details to OnLogAvailable.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                                        OnMessage(this.ConnectionFailedMessage, true);
                                        this.prvViewModel.IsNotInProcess = true;
                                        OnLogAvailable("Fail to connect to database (" + logConnectionString.ConnectionString + ") \n ErrorMessage" + ex.Message + "\n StackTrace : " + ex.StackTrace);
                        }));
                        // Ends the work item; the queued action above restores IsNotInProcess.
                        return;
                    }
                    List<string> dataBases = new List<string>();
                    if (connection.State == ConnectionState.Open)
                    {
                        // Calls the sp_databases stored procedure and reads its DATABASE_NAME
                        // column, one row per database.
                        SqlCommand command = new SqlCommand("sp_databases", connection);
                        command.CommandType = CommandType.StoredProcedure;
                        try
                        {
                            using(SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    dataBases.Add(reader["DATABASE_NAME"].ToString());
                                }
                            }
                            // The list is copied to an array on the UI thread only after the
                            // reader has finished filling it.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.prvViewModel.Databases = dataBases.ToArray();
                                    this.prvViewModel.IsNotInProcess = true;
                                    OnMessage("", false);
                                }));
                        }
                        catch (Exception ex)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                OnMessage(this.QueryDatabaseFailedMessage, true);
                                this.prvViewModel.IsNotInProcess = true;
                                OnLogAvailable("Getting Database list error \n ErrorMessge:" + ex.Message + "\n StackTrace : " + ex.StackTrace);
                            }));
                            return;
                        }
                        finally
                        {
                            // Runs after success, after the catch block's return and after any
                            // failure of the query, so the connection is closed in each of those
                            // cases.
                            connection.Close();
                        }
                    }
                });                    
            }
        }

        /// <summary>
        /// Opens a connection with the full string, Initial Catalog included, so it tests the
        /// chosen database rather than just the server. Unlike the other buttons it leaves
        /// IsNotInProcess as it is and shows no wait message, and a failure is reported only
        /// through ConnectionFailedMessage, with nothing logged.
        /// </summary>
        private void uxDatabaseConnectionTestButton_Click(object sender, RoutedEventArgs e)
        {
            if (Validate(true, false))
            {
                string connectionString = this.prvViewModel.GetConnectionString(uxPasswordBox.Password, false);
                System.Threading.ThreadPool.QueueUserWorkItem(n =>
                {
                    SqlConnection connection = new SqlConnection(connectionString);
                    try
                    {
                        connection.Open();
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            OnMessage(this.ConnectionSuccessMessage, false);                            
                        }));
                    }
                    catch
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            OnMessage(this.ConnectionFailedMessage,true);
                        }));
                    }
                    finally
                    {
                        connection.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Logger takes precedence: the LogAvailable event is raised only when no Logger is set.
        /// The handler is copied to a local so an unsubscribe between the null check and the call
        /// cannot leave it null.
        /// </summary>
        private void OnLogAvailable(string message)
        {
            if (this.Logger == null)
            {
                EventHandler<LogAvailableEventArgs> handler = this.LogAvailable;
                if (handler != null)
                {
                    handler(this, new LogAvailableEventArgs(message));
                }
            }
            else
            {
                this.Logger.AddLog(message);
            }
           
        }

        /// <summary>
        /// Writes Message and IsError for bindings, then raises MessageAvailable. Every caller in
        /// this class is on the UI thread, directly or through the Dispatcher, which setting a
        /// dependency property requires.
        /// </summary>
        private void OnMessage(string message,bool isError)
        {
            this.Message = message;
            this.IsError = isError;
            EventHandler<MessageAvailableEventArgs> handler = this.MessageAvailable;
            if (handler != null)
            {
                handler(this, new MessageAvailableEventArgs(message, isError));
            }
        }

        #endregion

        /// <summary>
        /// PasswordBox.Password cannot be bound, so password edits arrive here rather than through
        /// the view model. The handler applies the same rebuild as prvViewModel_PropertyChanged.
        /// </summary>
        private void uxPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.prvSelfChange = true;
            if (Validate(false, false))
            {
                ConnectionString = this.prvViewModel.GetConnectionString(uxPasswordBox.Password,false);
            }
            else
            {
                ConnectionString = "";
            }
            this.prvSelfChange = false;
        }
        
    }
}
