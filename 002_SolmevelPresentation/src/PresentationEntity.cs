/*
 * Base class for presentation entities that adds three behaviours to DataEntity's property store:
 * listening to the items of monitored collections, raising change notices for dependent
 * properties, and routing named method calls up through nested entities. Reflection results for
 * each type are computed once and kept in three static caches. Assigning a property runs
 * OnPropertyChanging, which detaches handlers from the old value, and then OnPropertyChanged,
 * which attaches them to the new one. Executing the entity as an ICommand with a Method: string
 * calls a method by name here and then raises ExecuteMethod, so an owning entity runs its method
 * of that name too; other parameters raise ExecuteCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Windows.Threading;
using System.Windows.Input;

namespace Solmevel.Presentation
{
    [Serializable]
    [DataContract(Namespace = "solmevel.presentation")]
    public abstract class PresentationEntity : DataEntity, ICommand, ICommandInvoker
    {
       /// <summary>
       /// Caches keyed by runtime type; once an entry is added, later calls return it as it is.
       /// </summary>
       private static readonly Dictionary<Type, List<string>> TypeMonitorings;
       private static readonly Dictionary<Type, Dictionary<string, string[]>> DependencyProfiles;
       private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> TypeMethods;
       static PresentationEntity()
        {
            TypeMonitorings = new Dictionary<Type, List<string>>();
            DependencyProfiles = new Dictionary<Type, Dictionary<string, string[]>>();
            TypeMethods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        }
        /// <summary>
        /// Returns the collection property names taken from MonitorSubItemPropertyChange attributes
        /// on the type, its own and inherited ones; a type with none gets an empty list.
        /// </summary>
        public static List<string> GetMonitoredProperties(Type type)
        {
            List<string> monitor;
            if (TypeMonitorings.ContainsKey(type))
            {
                monitor = TypeMonitorings[type];
            }
            else
            {
                monitor = type
                    .GetCustomAttributes(typeof(MonitorSubItemPropertyChangeAttribute), true)
                    .Cast<MonitorSubItemPropertyChangeAttribute>().Select(n => n.CollectionPropertyName).ToList();

                TypeMonitorings.Add(type, monitor);
            }
            return monitor;

        }

        /// <summary>
        /// Inverts the Dependency attributes into a map from a source property to the properties to
        /// renotify. Dependency("Total","Price","Qty") together with Dependency("Tax","Price") maps
        /// Price to Total and Tax, and Qty to Total. A type with no attributes maps to null, and
        /// that null is cached too.
        /// </summary>
        private static Dictionary<string, string[]> GetDependencyProfile(Type type)
        {
            Dictionary<string, string[]> prop;
            if (DependencyProfiles.ContainsKey(type))
            {
               prop = DependencyProfiles[type];
            }
            else
            {
                var att =  type.GetCustomAttributes(typeof(DependencyAttribute), true);
                if(att.Length==0)
                {
                    prop = null;
                }
                else
                {
                    prop = att.Cast<DependencyAttribute>().SelectMany(n => n.DependsOn.Select(m => new { Depends = m,  Property = n.PropertyName })).GroupBy(n=>n.Depends).ToDictionary(n=>n.Key, m => m.Select(p => p.Property).ToArray());
                }

                DependencyProfiles.Add(type, prop);
            }
            return prop;
        }

        private static Dictionary<string, MethodInfo> GetTypeMethods(Type type)
        {
            Dictionary<string, MethodInfo> mets;
            if (TypeMethods.ContainsKey(type))
            {
                mets = TypeMethods[type];
            }
            else
            {
                // Only methods declared on the runtime type itself; where several share a name,
                // the first one returned is kept.
                mets = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).GroupBy(n => n.Name).ToDictionary(g => g.Key, g => g.First());

                TypeMethods.Add(type, mets);
            }
            return mets;
        }

        /// <summary>
        /// Builds one entity per row of the table, in row order, each one passed its row through
        /// Load.
        /// </summary>
        public static ObservableCollection<E> GetEntities<E>(DataTable table) where E : PresentationEntity, new()
        {
            ObservableCollection<E> coll = new ObservableCollection<E>();

            coll.AddRange(table.Rows.Cast<DataRow>().Select(n => { var ent = new E(); ent.Load(n); return ent; }));

            return coll;
        }


        /// <summary>
        /// Handlers are left out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<ExecuteCommandEventArgs> ExecuteCommand;
        [field: NonSerialized]
        public event EventHandler<ExecuteMethodEventArgs> ExecuteMethod;


        /// <summary>
        /// Runs after the base notification and reads the property's new value so it can attach to
        /// it. Item handlers go on when the property is monitored, the ExecuteMethod relay goes on
        /// when the value is an ICommandInvoker, and each property that depends on this one gets a
        /// change notice.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs arg)
        {
            base.OnPropertyChanged(arg);

            List<string> monitor = GetMonitoredProperties(GetType());
            Dictionary<string, string[]> dependency = GetDependencyProfile(GetType());

            object value = GetValue(arg.PropertyName);
            if (monitor.Contains(arg.PropertyName))
            {
                // A collection gets a handler on each current item and on its own changes; any
                // other non-null monitored value must implement INotifyPropertyChanged.
                if (value is INotifyCollectionChanged)
                {
                    ICollection collection = value as ICollection;
                    if(collection.Count > 0)
                    {
                        foreach(DataEntity ent in collection)
                        {
                            ent.PropertyChanged += Item_PropertyChanged;
                        }
                    }
                    ((INotifyCollectionChanged)value).CollectionChanged += MonitoredCollectionChanged;
                }
                else if (value != null)
                {
                    ((INotifyPropertyChanged)value).PropertyChanged += Item_PropertyChanged;
                }
            }

            // Any ICommandInvoker value is relayed, monitored or not; this is how a nested
            // entity's method request reaches this one.
            ICommandInvoker commandinvoker = value as ICommandInvoker;
            if(commandinvoker != null)
            {
                commandinvoker.ExecuteMethod += Item_ExecuteMethod;
            }

            // Each dependent property gets its own notice, so a change to Price notifies Total and
            // then Tax.
            if (dependency != null && dependency.ContainsKey(arg.PropertyName))
            {
                string[] depend = dependency[arg.PropertyName];
                foreach (string n in depend)
                {
                    OnNotifyPropertyChanged(n);
                }
            }
        }
 

        /// <summary>
        /// When the change goes ahead, the current value is detached from the handlers that
        /// OnPropertyChanged attached to it.
        /// </summary>
        protected override void OnPropertyChanging(PropertyChangingEventArgs arg)
        {
            base.OnPropertyChanging(arg);

            if (!arg.Cancel)
            {
                object value = GetValue(arg.PropertyName);

                Dictionary<string, string[]> dependency = GetDependencyProfile(GetType());

                // This removal runs only for types with a dependency profile; monitored
                // collections are unhooked again below either way.
                if (dependency != null && value != null)
                {
                    if (value is INotifyCollectionChanged)
                    {
                        INotifyCollectionChanged cln = value as INotifyCollectionChanged;
                        cln.CollectionChanged -= MonitoredCollectionChanged;
                    }
                }
  

                ICommandInvoker commandinvoker = value as ICommandInvoker;
                if (commandinvoker != null)
                {
                    commandinvoker.ExecuteMethod -= Item_ExecuteMethod;
                }

                List<string> monitor = GetMonitoredProperties(GetType());

                // The item handlers come off for any non-null old value.
                if (monitor.Contains(arg.PropertyName))
                {
                    UnhookMonitoredValue(value);
                }
            }
            else
            {
                // A cancelled change queues a notice for the same property on the current thread's
                // dispatcher, so listeners read the kept value again.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    DisablePropertyChanged();
                    OnNotifyPropertyChanged(arg.PropertyName);
                    EnablePropertyChanged();
                }));
            }
        }

        private void Item_ExecuteMethod(object sender, ExecuteMethodEventArgs e)
        {
            OnExecuteMethod(e);
        }

        /// <summary>
        /// Looks up a method with the requested name declared on this entity's runtime type and
        /// invokes it, then raises ExecuteMethod whether or not one was found. An unknown name is
        /// skipped without error.
        /// </summary>
        protected virtual void OnExecuteMethod(ExecuteMethodEventArgs arg)
        {
            Dictionary<string, MethodInfo> dictionary = GetTypeMethods(GetType());
            if(dictionary.ContainsKey(arg.MethodName))
            {
                MethodInfo method = dictionary[arg.MethodName];
                ParameterInfo[] parameters = method.GetParameters();
                object[] defaultvalues = new object[parameters.Length];
                // Builds the arguments: a first parameter whose type accepts an ICommandInvoker
                // gets the source, other value types get their default (an int gets 0), and
                // remaining reference types get null.
                for(int i=0; i<parameters.Length;i++)
                {
                    if (i == 0 && parameters[i].ParameterType.IsAssignableFrom(typeof(ICommandInvoker)))
                    {
                        defaultvalues[i] = arg.Source;
                    }
                    else if (parameters[i].ParameterType.IsValueType)
                    {
                        defaultvalues[i] = Activator.CreateInstance(parameters[i].ParameterType);
                    }
                }
                method.Invoke(this, defaultvalues);
            }
            if(ExecuteMethod!=null)
             ExecuteMethod(this, arg);
        }


        protected virtual void OnExecuteCommand(object parameters)
        {
            ExecuteCommand?.Invoke(this, new ExecuteCommandEventArgs(parameters));
        }

        /// <summary>
        /// Raises ExecuteCommand with the string Command:Remove; what follows depends on the
        /// handler.
        /// </summary>
        public virtual void Remove()
        {
            OnExecuteCommand("Command:Remove");
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnSubPropertyChanged(sender, e);
        }


        /// <summary>
        /// Keeps item handlers in line with a monitored collection: new items are attached and old
        /// ones detached, while Move and Reset change nothing here.
        /// </summary>
        protected virtual void MonitoredCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items must be DataEntity instances, since the foreach cast throws otherwise.
                    foreach (DataEntity n in e.NewItems)
                    {
                        n.PropertyChanged += Item_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (DataEntity n in e.OldItems)
                    {
                        n.PropertyChanged -= Item_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (DataEntity n in e.NewItems)
                    {
                        n.PropertyChanged += Item_PropertyChanged;
                    }
                    foreach (DataEntity n in e.OldItems)
                    {
                        n.PropertyChanged -= Item_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Move:

                    break;
                case NotifyCollectionChangedAction.Reset:

                    break;
            }
        }

        /// <summary>
        /// Detaches from every monitored value before the base reset, so no handler from this
        /// entity stays on the old values.
        /// </summary>
        public override void Reset()
        {
            List<string> monitor = GetMonitoredProperties(GetType());
            foreach (string n in monitor)
            {
                // Each monitored value is unhooked before the base reset.
                UnhookMonitoredValue(GetValue(n));
            }

            base.Reset();
        }

        /// <summary>
        /// Takes this entity's handlers off a monitored value, and off each item of a monitored
        /// collection; a null value is skipped.
        /// </summary>
        private void UnhookMonitoredValue(object value)
        {
            if(value is INotifyCollectionChanged)
            {
                ICollection collection = value as ICollection;
                if(collection.Count > 0)
                {
                    foreach(DataEntity de in collection)
                    {
                        de.PropertyChanged -= Item_PropertyChanged;
                    }
                }
                ((INotifyCollectionChanged)value).CollectionChanged -= MonitoredCollectionChanged;
            }
            else if (value != null)
            {
                ((INotifyPropertyChanged)value).PropertyChanged -= Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Can always execute; CanExecuteChanged ignores subscriptions.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        event EventHandler ICommand.CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// A string starting with Method: is a method call, so Method:Remove calls Remove with this
        /// entity as the source. Anything else, including null or a string without that prefix, is
        /// raised as ExecuteCommand.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            if (parameter is string)
            {
                string commProp = (string)parameter;
                if (commProp.IndexOf("Method:") == 0)
                {
                    // Seven is the length of the Method: prefix.
                    commProp = commProp.Substring(7);
                    OnExecuteMethod(new ExecuteMethodEventArgs(commProp, this));
                    return;
                }
            }
            OnExecuteCommand(parameter);
        }
    }
}
