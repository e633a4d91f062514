/*
 * Adapts the untyped convert calls to typed ones that also take a typed parameter. Before either
 * typed override runs, Convert.ChangeType converts both the incoming value and the binding
 * parameter, and targetType is ignored.
 */
using System;
using System.Windows;
using Solmevel.Localization;
using System.Windows.Markup;

namespace Solmevel.Presentation.Converters {
public abstract class ValueConverterBase<S, T, P>: ValueConverterBase {

protected abstract T ConvertOverride(S value, P parameter);

protected abstract S ConvertBackOverride(T value, P parameter);

/// <summary>
/// Override this when the parameter can't pass through Convert.ChangeType. A null parameter gives
/// null for a reference P but throws for a value P.
/// </summary>
protected virtual P ConvertParameter(object parameter) {
return (P)Convert.ChangeType(parameter, typeof(P));
}//ConvertParameter

sealed protected override object ConvertOverride(object value, Type targetType, object parameter) {
return ConvertOverride((S)Convert.ChangeType(value, typeof(S)), ConvertParameter(parameter));
}//ConvertOverride

protected override object ConvertBackOverride(object value, Type targetType, object parameter) {
return ConvertBackOverride((T)Convert.ChangeType(value, typeof(T)), ConvertParameter(parameter));
}//ConvertBackOverride
}//ValueConverterBase
}//Solmevel.Presentation.Converters
