/*
 * Extends the web HTTP endpoint behavior so that operations can take nullable parameters from the
 * query string. For every operation it hands out a private converter that unwraps Nullable<T> to T
 * before delegating to the standard QueryStringConverter. Along the way it maps an empty or
 * missing query value to null and a null value back to an empty string.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel;

namespace Solmevel.ServiceModel
{
    public class MinolinWebHttpBehavior : WebHttpBehavior
    {
        public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            base.ApplyDispatchBehavior(endpoint, endpointDispatcher);
        }
        /// <summary>
        /// Called per operation, so each operation gets its own converter instance; the same
        /// converter handles all parameter types of that operation.
        /// </summary>
        protected override QueryStringConverter GetQueryStringConverter(OperationDescription operationDescription)
        {
            return new MinolinQueryStringConverter();
        }
        private class MinolinQueryStringConverter : QueryStringConverter
        {
            public override bool CanConvert(Type type)
            {
                // Example: int? is reduced to int, so the base converter reports it as
                // convertible; a non-nullable type passes through unchanged.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    type = type.GetGenericArguments()[0];
                }
                return base.CanConvert(type);
            }

            public override object ConvertStringToValue(string parameter, Type parameterType)
            {
                if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // A nullable parameter with a null or empty query value yields null instead of
                    // reaching the base parser; for a non-nullable type an empty string still goes
                    // to the base converter.
                    if (string.IsNullOrEmpty(parameter))
                    {
                        return null;
                    }
                    parameterType = parameterType.GetGenericArguments()[0];
                }
                return base.ConvertStringToValue(parameter, parameterType);
            }

            public override string ConvertValueToString(object parameter, Type parameterType)
            {
                if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    if (parameter == null)
                    {
                        // A null nullable value becomes an empty query value, which
                        // ConvertStringToValue above turns back into null.
                        return "";
                    }
                    parameterType = parameterType.GetGenericArguments()[0];
                }
                return base.ConvertValueToString(parameter, parameterType);
            }
        }
    }
}
