/*
 * Stores an entity's property values by name in one dictionary that derived classes read and write
 * through GetValue and SetValue, and raises change notifications on each write. A per-type profile
 * of public, non-indexed properties is built by reflection, cached, and used to look up declared
 * types, which decide what default a missing value gets and which type incoming data passes
 * through ChangeTypeTo with. Values are copied in from DataRows, other entities and plain objects,
 * and out to DataRows and objects. Clone makes a copy of the stored values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Solmevel
{
    [Serializable]
	[DataContract(Namespace="solmevel")]
    public abstract class DataEntity : INotifyPropertyChanged, ICloneable, System.Collections.Generic.IEnumerable<string>
    {
        [NonSerialized]
        private PropertyChangedEventHandler prvPropertyChanged;
        /// <summary>
        /// The only data member, serialized under the name "p"; the other fields are rebuilt lazily
        /// (see GetProperties) or start empty after deserialization.
        /// </summary>
        [DataMember(Name = "p")]
		private Dictionary<string, object> prvValues;
        [NonSerialized]
        private bool prvPropertyChangedDisabled;
        [NonSerialized]
        private Dictionary<string, PropertyInfo> prvProfile;
        /// <summary>
        /// Filled on first request for each type and kept for the life of the process.
        /// </summary>
        static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> TypeProfiles = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        public static Dictionary<string, PropertyInfo> GetTypeProfile<T>() where T : DataEntity
        {
            return GetTypeProfile(typeof(T));
        }

        static Dictionary<string, PropertyInfo> GetTypeProfile(Type type)
        {
            Dictionary<string, PropertyInfo> property;
            if (TypeProfiles.ContainsKey(type))
            {
                property = TypeProfiles[type];
            }
            else
            {
				// Indexers are left out, so the entity's own string indexer never appears in a
				// profile.
				property = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(n => n.GetIndexParameters().Length == 0).ToDictionary(n => n.Name, n => n);
                TypeProfiles.Add(type, property);
            }
            return property;
        }

        public static System.Collections.Generic.List<E> GetEntities<E>(DataTable table) where E : DataEntity, new()
        {
            // Each row becomes a new E filled by Load(DataRow), so every column of the table must
            // name a public property of E.
            var list = table.Rows.Cast<DataRow>().Select(row =>
            {
                E item = new E();
                item.Load(row);
                return item;
            });
            return list.ToList<E>();
        }

        /// <summary>
        /// Subscribers through the interface go to a separate handler from the public
        /// PropertyChanged event.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                this.prvPropertyChanged += value;
            }
            remove
            {
                this.prvPropertyChanged -= value;
            }
        }         

        public DataEntity()
        {
            this.prvValues = new Dictionary<string, object>();
        }

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs arg)
        {
			PropertyChanged?.Invoke(this, arg);
        }

		protected virtual void OnPropertyChanging(PropertyChangingEventArgs arg)
        {
			PropertyChanging?.Invoke(this, arg);
        }

        /// <summary>
        /// Interface subscribers are called on every notification; the public PropertyChanged event
        /// is skipped while notifications are disabled.
        /// </summary>
        protected virtual void OnNotifyPropertyChanged(string propertyName)
        {            
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
			prvPropertyChanged?.Invoke(this, args);
			if (!this.prvPropertyChangedDisabled)
            {
                this.OnPropertyChanged(args);
            }
        }

        /// <summary>
        /// Raises PropertyChanged with another object as the sender, and is not gated by the
        /// disabled flag.
        /// </summary>
        protected virtual void OnSubPropertyChanged(object instance, PropertyChangedEventArgs arg)
        {
			PropertyChanged?.Invoke(instance, arg);
        }

        protected bool IsPropertyChangedDisabled()
        {
            return this.prvPropertyChangedDisabled;
        }

        public void DisablePropertyChanged()
        {
            this.prvPropertyChangedDisabled = true;
        }

        public void EnablePropertyChanged()
        {
            this.prvPropertyChangedDisabled = false;
        }

        protected bool SafeSetValue(string propertyName, object value)
        {
            // The dictionary indexer throws KeyNotFoundException when the name is not a public
            // property of this type.
            var t = GetProperties()[propertyName];
            value = value.ChangeTypeTo(t.PropertyType, null);
            return this.SetValue(propertyName, value, t.PropertyType);
        }

		/// <summary>
		/// A missing key is first stored with the type's default (for example 0 for int), and the
		/// new value is compared with that. So SetValue("Count", 0, typeof(int)) on a fresh entity
		/// stores 0 but returns false and raises no events.
		/// </summary>
		protected bool SetValue(string propertyName, object value, Type type)
		{
			//если значение не определено, бросить исключение
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentException("Property name cannot be null or empty");
			}

			//существовует ли такое поля
			object old;
			// значение не найдено
			if (!this.prvValues.ContainsKey(propertyName))
			{
				// является ли поле структурным
				if (type.IsValueType)
				{
					// установить значение по умолчанию
					old = Activator.CreateInstance(type);
				}
				else
				{
					// установить пустое значение
					old = null;
				}
				//добавить значение
				this.prvValues.Add(propertyName, old);
			}
			else
			{
				old = prvValues[propertyName];
			}

			//проверить, изменилось ли значение
			bool changed = !object.Equals(old, value);

			// When a PropertyChanging handler sets Cancel, the stored value stays as it was and no
			// changed notification is raised, but the method still returns true.
			if (changed)
			{
				//заполнить параметры значения
				PropertyChangingEventArgs changingEventArgs = new PropertyChangingEventArgs(propertyName, value, type);

				//уведомить об изменении
				OnPropertyChanging(changingEventArgs);

				//если действие не подавлено
				if (changingEventArgs.Cancel == false)
				{
					//установить новое значение
					this.prvValues[propertyName] = value;

					//уведомление об изменении
					this.OnNotifyPropertyChanged(propertyName);
				}
			}

			return changed;
		}

		/// <summary>
		/// Uses the profile's declared type, so the name must be a public property of this type.
		/// </summary>
		protected object GetValue(string propertyName)
        {
            var t = GetProperties()[propertyName];
            return GetValue(propertyName, t.PropertyType);
        }

		/// <summary>
		/// Reading a missing value also stores its default, so the key then shows up in enumeration
		/// and in Reset notifications.
		/// </summary>
		protected object GetValue(string propertyName, Type type)
		{
			//если ‘имя св-ва не определено, бросить исключение
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentException("Property name cannot be null or empty");
			}

			//существует ли такое поле
			object value;
			// значение не найдено
			if (!this.prvValues.ContainsKey(propertyName))
			{
				//является ли поле структурным
				if (type.IsValueType)
				{
					//установить значение по умолчанию
					value = Activator.CreateInstance(type);
				}
				else
				{
					//установить пустое значение
					value = null;
				}
				//добавить значение
				this.prvValues.Add(propertyName, value);
			}
			else
			{
				value = this.prvValues[propertyName];
			}

			//вернуть полученное согласно описанию значение
			return value;
		}


		protected virtual bool SetValue<T>(string propertyName, T value)
        {
            return this.SetValue(propertyName, value, typeof(T));
        }

        /// <summary>
        /// Setter form that takes the calling property's name and its declared type.
        /// </summary>
        protected bool SetValue(object value, [CallerMemberName] string propertyName = null)
        {
            return this.SetValue(propertyName, value, GetProperties()[propertyName].PropertyType);
        }

        /// <summary>
        /// Without a name, the calling property's name is used.
        /// </summary>
        protected virtual T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            // An unboxing cast: a stored value of another type (for example a long under T = int)
            // throws InvalidCastException.
            return (T) this.GetValue(propertyName, typeof(T));
        }

        public virtual void Load(DataEntity item)
        {
            var pp = GetProperties();
            // Only keys that the source has stored and that are also properties here are copied,
            // so unrelated keys are skipped rather than throwing.
            foreach (string str in item.prvValues.Keys)
            {
                if (pp.ContainsKey(str))
                {
                    this.SafeSetValue(str, item.prvValues[str]);
                }
            }
        }

        public virtual void Load(DataRow row)
        {
            // Unlike Load(DataEntity), columns are not filtered, so a column with no matching
            // property makes SafeSetValue throw.
            foreach (DataColumn item in row.Table.Columns)
            {
                this.SafeSetValue(item.ColumnName, row[item]);
            }
        }

        public virtual void LoadObject(object o)
        {
            var oType = o.GetType();
            var oProps = oType.GetProperties();
            var pp = this.GetProperties();
            // The join matches by name only; each matched value goes through SafeSetValue, which
            // converts it to this entity's property type.
            var items = from a in pp
                        join b in oProps on a.Key equals b.Name
                        select new { Name = a.Key, Value = b.GetValue(o, null) };
            foreach (var item in items)
            {
                this.SafeSetValue(item.Name, item.Value);
            }
        }

        public virtual void SaveToObject(object o)
        {
            var oType = o.GetType();
            var oProps = oType.GetProperties();
            var pp = this.GetProperties();
            var props = from a in pp
                        join b in oProps on a.Key equals b.Name
                        select b;
            foreach (var p in props)
            {
                // Reading through GetValue gives a default for values never set, so every matched
                // target property is written.
                p.SetValue(o, this.GetValue(p.Name), null);
            }
        }

        /// <summary>
        /// Copies raw stored values with no type conversion, and only those already stored; other
        /// properties of the new O keep their initial values.
        /// </summary>
        public object GetObject<O>() where O : new()
        {
            Type type = typeof(O);
            PropertyInfo[] properties = type.GetProperties();
            object o = Activator.CreateInstance(type);
            foreach (PropertyInfo pi in properties)
            {
                if (this.prvValues.ContainsKey(pi.Name))
                {
                    pi.SetValue(o, this.prvValues[pi.Name], null);
                }
            }
            return o;
        }

        public virtual void Reset()
        {
            // Keys are copied first because Clear empties the key collection; each removed name is
            // then announced, and later reads return defaults.
            var list = this.prvValues.Keys.ToList();
            this.prvValues.Clear();
            foreach (var item in list)
            {
                this.OnNotifyPropertyChanged(item);
            }
        }

        public void Fill(DataRow row)
        {
            // Columns with no stored value are left unchanged in the row.
            row.BeginEdit();
            foreach (DataColumn item in row.Table.Columns)
            {
                if (this.prvValues.ContainsKey(item.ColumnName))
                {
                    row[item] = this.prvValues[item.ColumnName];
                }
            }
            row.EndEdit();
        }

        public virtual DataEntity Clone()
        {
            var properties = GetTypeProfile(this.GetType());
            DataEntity newEntity = CreateInstance();
            foreach (KeyValuePair<string, object> val in this.prvValues)
            {
                object newVal;
                // Each stored key must be a property of the runtime type, or this lookup throws.
                var p = properties[val.Key];
                if (val.Value == null)
                {
                    newVal = null;
                }
                else if (p.PropertyType.IsValueType)
                {
                    newVal = val.Value;
                }
                else
                {
                    if (typeof(ICloneable).IsAssignableFrom(p.PropertyType))
                    {
                        newVal = ((ICloneable)val.Value).Clone();
                    }
                    else
                    {
                        // The base CloneInstance returns the same reference, so such values are
                        // shared between the original and the copy unless a subclass overrides it.
                        newVal = CloneInstance(p.PropertyType, val.Value);
                    }
                }
                // Storing through SetValue runs the copy's changing and changed events for each
                // value.
                newEntity.SetValue(val.Key, newVal, p.PropertyType);
            }
            return newEntity;
        }

        protected virtual object CloneInstance(Type type, object instance)
        {
            return instance;
        }

        protected virtual DataEntity CreateInstance()
        {
            // Needs a public parameterless constructor on the runtime type; override to build
            // copies another way.
            return (DataEntity)Activator.CreateInstance(this.GetType());
        }

        public Dictionary<string, PropertyInfo> GetProperties()
        {
            // A null check rather than construction-time setup, because a deserialized instance
            // starts with this field null.
            if (this.prvProfile == null)
            {
                this.prvProfile = GetTypeProfile(this.GetType());
            }
            return this.prvProfile;
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Gets and sets by name through the profile, so the name must be a public property; the
        /// setter converts the value to the property's type.
        /// </summary>
        public virtual object this[string propertyName]
        {
            get
            {
                return this.GetValue(propertyName);
            }
            set
            {
                this.SafeSetValue(propertyName, value);
            }
        }



        /// <summary>
        /// Yields the names of stored values, including defaults stored by earlier reads, not the
        /// full property profile.
        /// </summary>
        public System.Collections.Generic.IEnumerator<string> GetEnumerator()
        {
            return this.prvValues.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.prvValues.Keys.GetEnumerator();
        }
    }

    
}
