/*
 * Starts the WPF application and exposes a layout direction read from the localized resources.
 */
using System;
using System.Windows;

namespace Minolin.Talrilia.Fingerprint
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        public static FlowDirection FlowDirection
        {
            get
            {
                // Enum.Parse is case-sensitive and throws unless the resource text is a
                // FlowDirection name such as "RightToLeft".
                return (FlowDirection)Enum.Parse(typeof(FlowDirection), global::Minolin.Talrilia.Fingerprint.Properties.Resources.FlowDirection); ;
            }
        }
    }
}
