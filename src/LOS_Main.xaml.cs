/*
 * Runs an update check as soon as the login window is built, then on a login button click passes
 * the typed username and password to LoginModule.Login with CheckLoginCredentials as the callback.
 * On a match it stores the user's IP, closes this window and opens MainProgramWindow; on no match
 * or a SqlException it shows an error box.
 */
using System.Data.SqlClient;
using System.Windows;
using LeagueOfSinged.Updater;
using LeagueOfSinged.Login;

namespace LeagueOfSinged
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

    }
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>


    public partial class MainWindow
    {


        private static MainProgramWindow mainWindow;

        public static bool isLoggedIn;
        public MainWindow()
        {
            InitializeComponent();

            // Check can end the process here, before the window is ever shown, when the server
            // version differs.
            Updater.Updater.Check();
        }


        public void CheckLogin()
        {

            try
            {
                // Only SqlException is handled; other exception types thrown during login reach
                // the caller.
                LoginModule.Login(usernameTB.Text,passwordTB.Text, CheckLoginCredentials);
            }
            catch (SqlException e)
            {
                MessageBox.Show(e.Message, "Login", MessageBoxButton.OK, MessageBoxImage.Error);
            }
           
        }
        
        /// <summary>
        /// Login can invoke this once per matching row, so success steps may repeat.
        /// </summary>
        void CheckLoginCredentials(bool login)
        {
            if(login == true)
            {
                LoginModule.UpdateInfo(usernameTB.Text, passwordTB.Text);
                mainWindow = new MainProgramWindow();
                // This window is closed before the new one is shown; the static field keeps the
                // new window referenced after this instance closes.
                Close();
                mainWindow.Show();
                mainWindow.Activate();
                mainWindow.Topmost = true;
                
            }
            else
            {
                MessageBox.Show("Incorrect login", "Login", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        private void loginButton_Click(object sender, RoutedEventArgs e)
        {
            this.CheckLogin();
        }
    }
}
