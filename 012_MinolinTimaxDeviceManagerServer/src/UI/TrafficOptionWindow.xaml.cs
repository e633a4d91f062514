/*
 * A dialog whose TOViewModel, held in Result, is also its data context, so bindings edit that
 * object directly. OK and Cancel only set DialogResult, which closes the window. The chosen
 * options remain readable through Result after the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Solmevel;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    /// <summary>
    /// Interaction logic for TrafficOptionWindow.xaml
    /// </summary>
    public partial class TrafficOptionWindow : Window
    {
        public TrafficOptionWindow()
        {
            InitializeComponent();
            // Created before DataContext is assigned, so bindings attach to the same instance that
            // Result exposes.
            Result = new TOViewModel();
            this.DataContext = Result;
        }

        public TOViewModel Result
        {
            get;
            set;
        }


        private void uxCancelButten_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void uxOKButten_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    public class TOViewModel : Solmevel.Presentation.PresentationEntity
    {
        public TOViewModel()
        {
            // IsNew starts as true for each new view model.
            IsNew = true;
        }
        public bool IsNew
        {
            get { return GetValue<bool>("IsNew"); }
            set { SetValue("IsNew", value); }
        }

        public bool IsAll
        {
            get { return GetValue<bool>("IsAll"); }
            set { SetValue("IsAll", value); }
        }

        /// <summary>
        /// From and To are nullable, so either end of the range can be left unset.
        /// </summary>
        public DateTime? From
        {
            get { return GetValue<DateTime?>("From"); }
            set { SetValue("From", value); }
        }

        public DateTime? To
        {
            get { return GetValue<DateTime?>("To"); }
            set { SetValue("To", value); }
        }
    }
}
