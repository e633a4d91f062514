using System;
using System.Windows;
using System.Windows.Controls;
using Solmevel;
using Solmevel.Presentation;
using System.Windows.Markup;

namespace Solmevel.Presentation {
/// <summary>
/// Represents an interface for command invoker.
/// </summary>
public interface ICommandInvoker {
/// <summary>
/// Occurs while command is executed.
/// </summary>
event EventHandler<ExecuteCommandEventArgs> ExecuteCommand;

/// <summary>
/// Occurs while method is executed.
/// </summary>
event EventHandler<ExecuteMethodEventArgs> ExecuteMethod;
}//ICommandInvoker
}//Solmevel.Presentation
