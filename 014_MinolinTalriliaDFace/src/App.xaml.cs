/*
 * Starts the WPF application and exposes its layout direction, parsed from the localized
 * FlowDirection resource string into the FlowDirection enum.
 */
using System;
using System.Windows;
using Minolin.Talrilia.DFace.Properties;
using System.Windows.Markup;

namespace Minolin.Talrilia.DFace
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

        /// <summary>
        /// The string is parsed again on every read, and Enum.Parse throws if it is not a
        /// FlowDirection name.
        /// </summary>
        public static FlowDirection FlowDirection { get { return (FlowDirection)Enum.Parse(typeof(FlowDirection), Minolin.Talrilia.DFace.Properties.Resources.FlowDirection); } }
    }
}
