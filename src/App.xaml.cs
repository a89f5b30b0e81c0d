using IxreNex.Library;
using Microsoft.VisualBasic;
using System.Windows;

namespace IxreNex
{
    /// <summary>
    /// Asks for the account, logs in, then opens the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string username = Interaction.InputBox("Username:", "Log in", "");
            string password = Interaction.InputBox("Password:", "Log in", "");
            if (!await Newton_Main.Login(username, password))
            {
                MessageBox.Show("Login refused.");
                Shutdown();
                return;
            }
            new MainWindow().Show();
        }
    }
}
