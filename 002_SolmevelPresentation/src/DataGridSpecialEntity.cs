/*
 * Keeps a tri-state IsAllChecked flag and a SelectedCount in step with the IsSelected flags of the
 * rows in SubItems. Assigning SubItems passes through OnPropertyChanging, which detaches the old
 * collection and seeds prvInternallySelected from rows whose InternallyIsSelected is true.
 * OnPropertyChanged then attaches the count handler to the new collection. Row flag changes reach
 * OnSubPropertyChanged through the base class, because SubItems is monitored, and setting
 * IsAllChecked pushes the value down to the rows. When prvInternallySelected holds rows, both
 * directions act on those rows only instead of all of SubItems, and the OnSelectedItemsChanged
 * command refills that set from a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Windows.Input;

namespace Solmevel.Presentation
{
    /// <summary>
    /// Has the base class attach to each row of SubItems, which is how row changes reach
    /// OnSubPropertyChanged.
    /// </summary>
    [MonitorSubItemPropertyChange("SubItems")]
   public class DataGridSpecialEntity<T> : PresentationEntity
        where T : DataGridSpecialSubItemEntity
    {
        /// <summary>
        /// Rows the check-all box acts on; when empty it acts on all of SubItems. Kept by
        /// InternallyIsSelected changes and replaced by the command below.
        /// </summary>
        private ObservableCollection<T> prvInternallySelected = new ObservableCollection<T>();
        public DataGridSpecialEntity() { OnSelectedItemsChanged = new SelectedItemsChengedCommand(this); }



        /// <summary>
        /// Runs before SubItems takes a new non-null collection: the old collection loses the count
        /// handler, the set is rebuilt from the rows in arg.Value, and the count starts again. A
        /// null assignment leaves all three as they were.
        /// </summary>
        protected override void OnPropertyChanging(PropertyChangingEventArgs arg)
        {
            if(arg.PropertyName == "SubItems")
            {
                if(arg.Value!=null)
                {
                    if (SubItems != null)
                    {
                        SubItems.CollectionChanged -= SubItems_CollectionChanged;
                    }
                    prvInternallySelected.Clear();
                    prvInternallySelected.AddRange(((ObservableCollection<T>)arg.Value).Where(n => n.InternallyIsSelected));
                    // The count starts at zero even when some new rows are already selected; it
                    // only moves on later changes.
                    SelectedCount = 0;
                }
            }
            base.OnPropertyChanging(arg);
        }

        public ICommand OnSelectedItemsChanged { get; private set; }


        /// <summary>
        /// Pushes a non-null IsAllChecked down to the rows, and hooks the count handler after
        /// SubItems changes; a null IsAllChecked, the mixed state, changes no rows.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs arg)
        {
            if(arg.PropertyName == "IsAllChecked")
            {
                if (IsAllChecked != null)
                {
                    // The IsSelected branch of OnSubPropertyChanged only counts while
                    // IsPropertyChangedDisabled() is false, so the count is adjusted directly
                    // here.
                    DisablePropertyChanged();
                  
                    if(prvInternallySelected.Count==0)
                    {
                        if (SubItems != null)
                        {
                            foreach (T n in SubItems)
                            {
                                n.IsSelected = IsAllChecked.Value;
                            }
                            // Set to the row count when the box was checked, and to zero when it
                            // was cleared.
                            SelectedCount = IsAllChecked.Value ? SubItems.Count : 0;
                        }
                    }
                    else
                    {
                        // Only rows whose flag actually flips move the count: with 3 rows in the
                        // set and 1 already selected, checking the box adds 2.
                        foreach (T n in prvInternallySelected)
                        {
                            if(n.IsSelected != IsAllChecked.Value)
                            {
                                if(IsAllChecked.Value)
                                {
                                    SelectedCount++;

                                }
                                else
                                {
                                    SelectedCount--;
                                }
                            }
                            n.IsSelected = IsAllChecked.Value;
                        }
                    }

                    if(prvInternallySelected.Any(n=>n.IsSelected != IsAllChecked.Value))
                    {
                        IsAllChecked = null;
                    }
                    EnablePropertyChanged();
                }
            }
            else if(arg.PropertyName =="SubItems")
            {
                // Hooks the count handler only when a collection was assigned.
                if (SubItems != null)
                {
                    SubItems.CollectionChanged += SubItems_CollectionChanged;
                }
            }
            base.OnPropertyChanged(arg);
        }


        /// <summary>
        /// Adjusts SelectedCount for rows added to or taken from SubItems; Replace and Move leave
        /// it unchanged and Reset sets it to zero.
        /// </summary>
        private void SubItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Adding two rows of which one has IsSelected set raises the count by one.
                    foreach(T n in e.NewItems)
                    {
                        if(n.IsSelected)
                        {
                            SelectedCount++;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Once the collection is empty the count is set straight to zero instead of
                    // being decremented.
                    if (SubItems.Count == 0)
                    {
                        SelectedCount = 0;
                    }
                    else
                    {
                        foreach (T n in e.OldItems)
                        {
                            if (n.IsSelected)
                            {
                                SelectedCount--;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    SelectedCount = 0;
                    break;
            }
        }

        /// <summary>
        /// Handles flag changes from single rows. InternallyIsSelected adds the row to the set or
        /// drops it; IsSelected moves the count by one and recomputes IsAllChecked over the set, or
        /// over all of SubItems when the set is empty.
        /// </summary>
        protected override void OnSubPropertyChanged(object instance, PropertyChangedEventArgs arg)
        {
            if(arg.PropertyName== "InternallyIsSelected")
            {
                T instanced = (T)instance;
                if(instanced.InternallyIsSelected)
                {
                    prvInternallySelected.Add(instanced);
                }
                else
                {
                    prvInternallySelected.Remove(instanced);
                }
            }
            else if(arg.PropertyName == "IsSelected")
            {
                if(!IsPropertyChangedDisabled())
                {

                    if (((T)instance).IsSelected)
                    {
                        SelectedCount++;
                    }
                    else
                    {
                        SelectedCount--;
                    }

                    ObservableCollection<T> selectables;
                    if (prvInternallySelected.Count == 0)
                    {
                        selectables = SubItems;
                    }
                    else
                    {
                        selectables = prvInternallySelected;
                    }

                    DisablePropertyChanged();
                    
                    // Mixed flags give null: rows true, true, false make IsAllChecked null, while
                    // all true makes it true.
                    if (selectables.Any(n =>n.IsSelected!=selectables[0].IsSelected))
                    {
                        IsAllChecked = null;
                    }
                    else
                    {
                        IsAllChecked = selectables[0].IsSelected;
                    }

                    EnablePropertyChanged();
                }
            }
            base.OnSubPropertyChanged(instance, arg);
        }


        /// <summary>
        /// Null means the rows disagree; a true or false value set here is pushed down to the rows.
        /// </summary>
        public bool? IsAllChecked { get { return GetValue<bool?>(); } set { SetValue(value); } }

        public ObservableCollection<T> SubItems { get { return GetValue<ObservableCollection<T>>(); } set { SetValue(value); } }

        /// <summary>
        /// Kept up to date step by step by the handlers above rather than recounted from SubItems.
        /// </summary>
        public int SelectedCount { get { return GetValue<int>();  } set { SetValue(value); } }









        /// <summary>
        /// Command behind OnSelectedItemsChanged; it can always execute and never raises
        /// CanExecuteChanged.
        /// </summary>
        private class SelectedItemsChengedCommand :ICommand
        {
            private DataGridSpecialEntity<T> prvParent;

            public SelectedItemsChengedCommand(DataGridSpecialEntity<T> parent)
            { prvParent = parent; }

            event EventHandler ICommand.CanExecuteChanged { add { } remove { } }


            bool ICommand.CanExecute(object parameter)
            {
                return true;
            }


            /// <summary>
            /// The parameter must be an IList whose items are all T, as Cast&lt;T&gt; throws on any
            /// other item. A fresh collection replaces the set, and IsAllChecked becomes the shared
            /// IsSelected value of the new rows, or null when they differ; an empty list leaves
            /// IsAllChecked as it was.
            /// </summary>
            void ICommand.Execute(object parameter)
            {
                prvParent.prvInternallySelected = new ObservableCollection<T>();
                prvParent.prvInternallySelected.AddRange(((IList)parameter).Cast<T>());

                prvParent.DisablePropertyChanged();
                if (prvParent.prvInternallySelected.Count > 0)
                {
                    if (prvParent.prvInternallySelected.Any(n => n.IsSelected != prvParent.prvInternallySelected[0].IsSelected))
                    {
                        prvParent.IsAllChecked = null;
                    }
                    else
                    {
                        prvParent.IsAllChecked = prvParent.prvInternallySelected[0].IsSelected;
                    }
                }
                prvParent.EnablePropertyChanged();
            }
        }
    }
}
