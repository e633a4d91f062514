/*
 * Parses the FlowDirection resource text into the WPF enum on every read and starts the
 * application.
 */
using System.Windows;

namespace Minolin.Talrilia.Face
{

    public partial class App : Application
    {
        public static FlowDirection FlowDirection => (FlowDirection)System.Enum.Parse(typeof(FlowDirection), Minolin.Talrilia.Face.Properties.Resources.FlowDirection);

        public App()
        {
            InitializeComponent();
        }
    }
}
