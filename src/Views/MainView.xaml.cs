using System.Windows;
using DorreRel.ViewModels;

namespace DorreRel.Views
{
    /// <summary>
    /// The wizard window. It shows the current screen of the given view model.
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(MainViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The close box cancels as the Cancel button does, and the window stays open: the view
            // model asks, cancels a running apply, or shuts the Dispatcher down.
            Closing += (sender, args) =>
            {
                args.Cancel = true;
                viewModel.CancelCommand.Execute(null);
            };
        }
    }
}
