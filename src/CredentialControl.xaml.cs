/*
 * Binds a username and password pair to the RegistryData set as DataContext and switches its ALM
 * authentication mode to OAuth2. When a new data object arrives, the fields are filled from it
 * only if it was already in OAuth2 mode; after that, each edit of either field is written back to
 * the data.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    /// <summary>
    /// Interaction logic for CredentialControl.xaml
    /// </summary>
    public partial class CredentialControl : UserControl
    {
        public CredentialControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (RegistryData == null)
            {
                return;
            }

            m_credentialsRadioButton.IsChecked = true;
            if (RegistryData.AlmAuthenticationMode.Equals(ALMAuthenticationModes.OAuth2))
            {
                m_password.Password = RegistryData.ALMAuthenticationPassword;
                m_username.Text = RegistryData.ALMAuthenticationUsername;
            }

            // Set after the check above, so a data object in any other mode leaves the fields
            // unfilled and then has its mode replaced.
            RegistryData.AlmAuthenticationMode = ALMAuthenticationModes.OAuth2;
        }

        public RegistryData RegistryData
        {
            get { return DataContext as RegistryData; }
            set { DataContext = value; }
        }

        private void OnSecretChanged(object sender, RoutedEventArgs e)
        {
            RegistryData.ALMAuthenticationPassword = m_password.Password;
        }

        private void OnAPIKeyChanged(object sender, TextChangedEventArgs e)
        {
            RegistryData.ALMAuthenticationUsername = m_username.Text;
        }
    }
}
