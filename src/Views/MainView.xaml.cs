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
        }
    }
}
