/*
 * Observable list of PresentationEntity items that raises a cancelable NotifyCollectionChanging
 * before each insert, remove, move, replace and clear, and subscribes to each item's
 * ExecuteCommand and ExecuteMethod while the item is in the list. Item commands with a "Command:"
 * string parameter can remove or reorder the item that raised them. Method requests, from items or
 * from "Method:" parameters given to the collection's own ICommand.Execute, are looked up by
 * reflection on the collection's runtime type and invoked on it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Solmevel.Presentation
{
    [System.Serializable]
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T> , ICommand , ICommandInvoker where T : PresentationEntity
    {
        /// <summary>
        /// This method occours when item command is executed, although it does not execute if this collection command caused.
        /// </summary>
        [field: System.NonSerialized]
        public event System.EventHandler<ItemCommandExecuteEventArgs> ItemCommandExecute;

        /// <summary>
        /// Raised at the end of every ICommand.Execute call, after any built-in "Command:" or
        /// "Method:" handling.
        /// </summary>
        [field: System.NonSerialized]
        public event System.EventHandler<ExecuteCommandEventArgs> ExecuteCommand;

        /// <summary>
        /// Raised after each method request, from an item or from the collection itself, whether or
        /// not a matching method was found.
        /// </summary>
        [field:System.NonSerialized]
        public event System.EventHandler<ExecuteMethodEventArgs> ExecuteMethod;

        [field: System.NonSerialized]
        public event System.EventHandler<NotifyCollectionChangingEventArgs> NotifyCollectionChanging;

        /// <summary>
        /// Items are added one at a time, each raising its own changing and changed events; a
        /// canceled insert skips that item and the loop goes on.
        /// </summary>
        public void AddRange(IEnumerable<T> enumerable)
        {
            foreach (var item in enumerable)
                Add(item);
        }

        /// <summary>
        /// Removes every item the predicate matches. Each one goes through Remove, so each raises
        /// its own changing event, as in AddRange.
        /// </summary>
        public void RemoveBy(System.Func<T, bool> predicate)
        {
            // ToList snapshots the matches first, since removing while enumerating the collection
            // itself would throw.
            foreach (var item in this.Where(predicate).ToList())
                Remove(item);
        }

        /// <summary>
        /// One cache per closed ObservableCollection&lt;T&gt;, keyed by runtime type, so the
        /// reflection scan runs once per type.
        /// </summary>
        private static readonly Dictionary<System.Type, Dictionary<string, MethodInfo>> TypeMethods = new Dictionary<System.Type, Dictionary<string, MethodInfo>>();

        private static Dictionary<string, MethodInfo> GetTypeMethods(System.Type type)
        {
            Dictionary<string, MethodInfo> dic;
            if (TypeMethods.ContainsKey(type))
                dic = TypeMethods[type];
            else
                TypeMethods.Add(type, dic = type.GetMethods(BindingFlags.NonPublic |  BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public).GroupBy(m=>m.Name).ToDictionary(g=>g.Key , g=>g.First()));
            return dic;
        }

        /// <summary>
        /// A canceled insert returns before wiring, so the item gets no subscriptions; wiring comes
        /// before base.InsertItem so the item's events already route here when CollectionChanged
        /// fires.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            var arg = new NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction.Add, item, index);
            OnNotifyCollectionChanging(arg);
            if (arg.Cancel)
                return;

            if (item != null)
            {
                WireItemEvent(item);
            }

            base.InsertItem(index, item);
        }

        private void item_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            OnItemCommandExecute(sender as PresentationEntity , e.Parameters);
        }

        protected override void RemoveItem(int index)
        {
            // Read before removal so the changing event can report the item; unwiring stops a
            // removed item from still driving this collection.
            T item = this[index];
            var arg = new NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction.Remove, item , index);
            OnNotifyCollectionChanging(arg);
            if (arg.Cancel)
                return;

            if (item != null)
            {
                UnwireItemEvent(item);
            }

            base.RemoveItem(index);
        }

        /// <summary>
        /// Moves change no subscriptions, since the item stays in the list.
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            T item = this[oldIndex];
            var arg = new NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction.Move, item , newIndex, oldIndex);
            OnNotifyCollectionChanging(arg);
            if (arg.Cancel)
                return;

            base.MoveItem(oldIndex, newIndex);
            
        }

        /// <summary>
        /// Reset carries no items, so changing handlers can't see which ones go; each item is
        /// unwired before the base empties the list.
        /// </summary>
        protected override void ClearItems()
        {
            var arg = new NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction.Reset);
            OnNotifyCollectionChanging(arg);
            if (arg.Cancel)
                return;

            foreach (var item in this)
            {
                if (item != null)
                    UnwireItemEvent(item);
            }
            base.ClearItems();
        }

        protected void WireItemEvent(T item)
        {
            item.ExecuteCommand += item_ExecuteCommand;
            item.ExecuteMethod += item_ExecuteMethod;
        }

        protected void UnwireItemEvent(T item)
        {
            item.ExecuteCommand -= item_ExecuteCommand;
            item.ExecuteMethod -= item_ExecuteMethod; 
        }
        
        /// <summary>
        /// The old item is unwired before the new one is wired, so setting the same item at its own
        /// index leaves it with exactly one subscription.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            T item2 = this[index];
            var arg = new NotifyCollectionChangingEventArgs(NotifyCollectionChangedAction.Replace, item, item2, index);
            OnNotifyCollectionChanging(arg);
            if (arg.Cancel)
                return;

            if (item2 != null)
            {
                UnwireItemEvent(item2);
            }

            if (item != null)
            {
                WireItemEvent(item);
            }

            base.SetItem(index, item);
        }

        private void item_ExecuteMethod(object sender, ExecuteMethodEventArgs e)
        {
            OnExecuteMethod(e);
        }

        protected virtual void OnNotifyCollectionChanging(NotifyCollectionChangingEventArgs arg)
        {
            NotifyCollectionChanging?.Invoke(this, arg);
        }

        /// <summary>
        /// The parameter must start with "Command:" at position 0, and Substring(8) drops that
        /// prefix. "Command:MoveUp" from the item at index 3 calls Move(3, 2), while an item
        /// already first is left alone; unknown names do nothing. Remove goes through RemoveItem,
        /// so a handler can cancel it. ItemCommandExecute is raised in every case, after any
        /// change.
        /// </summary>
        protected virtual void OnItemCommandExecute(PresentationEntity item, object parameters)
        {
            if (parameters is string)
            {
                string s = (string)parameters;
                if (s.IndexOf("Command:") == 0)
                {
                    s = s.Substring(8);
                    if (s == "Remove")
                    {
                        Remove((T)((object)item));
                    }
                    else if (s == "MoveUp")
                    {
                        int i = ((IEnumerable<PresentationEntity>)this).IndexOf(item);
                        if (i > 0)
                        {
                            Move( i, i - 1);
                        }
                    }
                    else if (s == "MoveDown")
                    {
                        int i = ((IEnumerable<PresentationEntity>)this).IndexOf(item);
                        if (i < Count - 1)
                        {
                            Move( i, i + 1);
                        }
                    }
                    else if (s == "MoveLast")
                    {
                        int i = ((IEnumerable<PresentationEntity>)this).IndexOf(item);
                        if (i < Count - 1)
                        {
                            Move( i, Count - 1);
                        }
                    }
                    else if (s == "MoveFirst")
                    {
                        int i = ((IEnumerable<PresentationEntity>)this).IndexOf(item);
                        if (i > 0)
                        {
                            Move( i, 0);
                        }
                    }
                }
            }

            ItemCommandExecute?.Invoke(this, new ItemCommandExecuteEventArgs(item, parameters));
        }

        /// <summary>
        /// A first parameter that can hold an ICommandInvoker gets arg.Source, value-type
        /// parameters get their default, and others stay null: Save(ICommandInvoker source, int n)
        /// runs as Save(source, 0). Non-public methods are found too. Unknown names skip the call,
        /// and ExecuteMethod is raised either way.
        /// </summary>
        protected virtual void OnExecuteMethod(ExecuteMethodEventArgs arg)
        {
            var typemethods = GetTypeMethods(this.GetType());
            if (typemethods.ContainsKey(arg.MethodName))
            {
                var info = typemethods[arg.MethodName];
                var argsInfo = info.GetParameters();
                var condarg = new object[argsInfo.Length];
                for (int i = 0; i < argsInfo.Length; i++)
                    if (i == 0 && (argsInfo[i].ParameterType).IsAssignableFrom(typeof(ICommandInvoker)))
                        condarg[i] = arg.Source;
                    else if (argsInfo[i].ParameterType.IsValueType)
                        condarg[i] = System.Activator.CreateInstance(argsInfo[i].ParameterType);

                // Exceptions thrown inside the invoked method reach the caller wrapped in
                // TargetInvocationException.
                typemethods[arg.MethodName].Invoke(this, condarg);
            }

            if (this.ExecuteMethod != null)
                this.ExecuteMethod.Invoke(this, arg);
                
        }

        /// <summary>
        /// Called with no arguments by "Command:Add", which then needs a public parameterless
        /// constructor on T; override to build items differently.
        /// </summary>
        protected virtual T CreateInstance(params object[] parameters)
        {
            return (T)System.Activator.CreateInstance(typeof(T), parameters);
        }

        protected virtual void OnExecuteCommand(object parameters)
        {
            this.ExecuteCommand?.Invoke(this, new ExecuteCommandEventArgs(parameters));
        }

        /// <summary>
        /// Always true, and CanExecuteChanged ignores subscribers, so controls bound to the
        /// collection stay enabled.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        event System.EventHandler ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// "Command:Add" adds a new item from CreateInstance, "Command:Clear" clears, and
        /// "Method:Refresh" requests a method named Refresh with this collection as source,
        /// Substring(7) dropping "Method:". These go through the overridden list methods, so they
        /// raise changing events and can be canceled.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            if (parameter is string)
            {
                string s = (string)parameter;
                if (s.IndexOf("Command:") == 0)
                {
                    s = s.Substring(8);
                    if (s == "Add")
                    {
                        Add(CreateInstance(new object[] { }));
                    }
                    else if (s == "Clear")
                    {
                        Clear();
                    }
                }
                else if (s.IndexOf("Method:") == 0)
                {
                    OnExecuteMethod(new ExecuteMethodEventArgs(s.Substring(7), this));
                }
            }
            OnExecuteCommand(parameter);
        }

    }
}
