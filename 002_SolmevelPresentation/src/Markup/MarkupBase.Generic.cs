/*
 * Generic markup extension base whose sealed ProvideValue records the XAML target object, target
 * property and root object, cast to To and Tr, then returns the subclass's ProvideValueOverride
 * result.
 */
using System;
using System.Windows.Markup;


namespace Solmevel.Presentation.Markup
{
	public abstract class MarkupBase<To, Tret, Tr> : MarkupExtension
	{

		protected To TargetObject { get; private set; }
		protected object TargetProperty { get; private set; }
		protected Tr Root { get; private set; }
		
		public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
           
            
            var provider = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
			if (provider != null)
			{
				// These casts throw when the target or root is not of type To or Tr; when a
				// service is missing, the property keeps its earlier value.
				TargetObject = (To)provider.TargetObject;
				TargetProperty = provider.TargetProperty;
			}

			var rootProvider = (System.Xaml.IRootObjectProvider)serviceProvider.GetService(typeof(System.Xaml.IRootObjectProvider));
			if (rootProvider != null)
			{
				Root = (Tr)rootProvider.RootObject;
			}
      
            return ProvideValueOverride();
		}

		protected abstract Tret ProvideValueOverride();
	}
}
