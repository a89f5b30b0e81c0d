/*
 * Shows the launcher for the logged-in user. The Messages button loads the messages page and
 * enables Home; the Home button unloads it and disables Home again.
 */
using IxreNex.Library;
using IxreNex.ViewModels;
using System.Windows;

namespace IxreNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The field initializer runs before the constructor, so a null Cache.AccountInfo throws
        /// here.
        /// </summary>
        readonly LauncherViewModel viewModel = new LauncherViewModel { Username = Cache.AccountInfo.Username };

        public MainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void btnMessages_Click(object sender, RoutedEventArgs e)
        {
            unifiedMessages.Load();
            viewModel.IsHomeButtonEnabled = true;
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            unifiedMessages.Unload();
            viewModel.IsHomeButtonEnabled = false;
        }
    }
}
