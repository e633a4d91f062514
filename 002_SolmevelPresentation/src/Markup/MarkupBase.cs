/*
 * Untyped markup extension base: the sealed ProvideValue stores the target, target property, root
 * object and XAML type resolver from the service provider, then hands control to
 * ProvideValueOverride, so subclasses read those properties there instead of overriding
 * ProvideValue.
 */
using System;
using System.Windows.Markup;

namespace Solmevel.Presentation.Markup
{
	public abstract class MarkupBase : MarkupExtension
	{
		protected object Target { get; private set; }
		protected object TargetProperty { get; private set; }
		protected object Root { get; private set; }
		protected IXamlTypeResolver TypeResolver { get; private set; }
		public sealed override object ProvideValue(IServiceProvider serviceProvider)
		{
			var provider = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
			if (provider != null)
			{
				Target = provider.TargetObject;
				TargetProperty = provider.TargetProperty;
			}

			var rootProvider = (System.Xaml.IRootObjectProvider)serviceProvider.GetService(typeof(System.Xaml.IRootObjectProvider));
			if (rootProvider != null)
			{
				Root = rootProvider.RootObject;
			}
			// Unlike the casts above, as yields null here when no resolver service is offered.
			TypeResolver = serviceProvider.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver;
			return ProvideValueOverride();
		}

		protected abstract object ProvideValueOverride();
	}
}
