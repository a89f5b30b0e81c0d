/*
 * Shows two input boxes for the username and password, then awaits Newton_Main.Login, which fills
 * Cache on success. A refused login or any exception becomes a message box and the app shuts down.
 * Only after a successful login is MainWindow created, because its view model reads
 * Cache.AccountInfo.Username.
 */
using IxreNex.Library;
using Microsoft.VisualBasic;
using System;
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
            // A cancelled input box gives an empty string, which is still sent to Login as it
            // stands.
            string username = Interaction.InputBox("Username:", "Log in", "");
            string password = Interaction.InputBox("Password:", "Log in", "");
            string failure = null;
            try
            {
                if (!await Newton_Main.Login(username, password))
                    failure = "Login refused.";
            }
            catch (Exception ex)
            {
                failure = "Error logging in: " + ex.Message;
            }
            if (failure != null)
            {
                MessageBox.Show(failure);
                Shutdown();
                // Shutdown does not end this method, so the return keeps MainWindow from opening
                // after a failed login.
                return;
            }
            new MainWindow().Show();
        }
    }
}
