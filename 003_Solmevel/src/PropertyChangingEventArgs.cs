using System;

namespace Solmevel
{
    /// <summary>
    /// Passed to PropertyChanging handlers before a stored value is replaced.
    /// </summary>
    public class PropertyChangingEventArgs : EventArgs
    {
        /// <summary>Инициализирует новый экземпляр класса PropertyChangingEventArgs.</summary>
        public PropertyChangingEventArgs(string propertyName, object value, Type propertyType)
        {
            PropertyType = propertyType;
            Value = value;
            PropertyName = propertyName;
        }

        /// <summary>Имя изменяемого свойства</summary>
        public string PropertyName
        {
            get;
            private set;
        }

        /// <summary>Обработчик может установить в этом значении свойства True, чтобы отменить принятие свойствам нового значения</summary>
        public bool Cancel
        {
            get;
            set;
        }

        /// <summary>Обработчик может установить в этом свойстве новое значение</summary>
        public object Value
        {
            get;
            set;
        }

        /// <summary>Тип изменяемого свойства</summary>
        public Type PropertyType
        {
            get;
            private set;
        }
    }
}
