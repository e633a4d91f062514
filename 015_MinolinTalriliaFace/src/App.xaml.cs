/*
 * Application class that loads its XAML-declared resources and exposes the UI flow direction, read
 * from a localized resource string.
 */
using System;
using System.Windows;
using Minolin.Talrilia.Face.Properties;
using System.Windows.Threading;
using Minolin.Talrilia.Face.PluginFramework;
using System.Windows.Controls;
using Solmevel.Threading;
using System.Linq.Expressions;
using Minolin.Talrilia.Face.IPC;
using Solmevel;
using Solmevel.Encrypt;
using Solmevel.ProgramHelper;
using Solmevel.Presentation;

namespace Minolin.Talrilia.Face
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        #region FlowDirection
        public static FlowDirection FlowDirection
        {
            get
            {
                // Parsed on every read. Enum.Parse accepts only member names such as LeftToRight
                // or RightToLeft, or their numeric values, and throws ArgumentException for any
                // other string.
                return (FlowDirection)Enum.Parse(typeof(FlowDirection),
                                                                Face.Properties.Resources.FlowDirection);
            }
        }
        #endregion

    }
}
