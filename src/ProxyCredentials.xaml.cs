/*
 * Binds the proxy user name, password, domain and always-ask check box to the shared RegistryData.
 * LoadFromRegistry copies the stored values into the controls, SaveToRegistry copies them back,
 * and Edited marks the data as modified.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    /// <summary>
    /// The credentials that the WebGate client gives the proxy.
    /// </summary>
    public partial class ProxyCredentials : UserControl, IRegUIControl
    {
        public TabItem ParentTab { get; set; }
        private RegistryData m_data;

        public ProxyCredentials(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }

        public override string ToString()
        {
            return "Proxy Credentials";
        }

        public string Header { get { return this.ToString(); } }

        public void SaveToRegistry()
        {
            // A check box in the unset (null) state is saved as false.
            m_data.ProxyAlwaysAskCreds = ProxyAlwaysAskCreds.IsChecked ?? false;
            m_data.ProxyUserName = ProxyUserName.Text;
            m_data.ProxyPassword = ProxyPassword.Password;
            m_data.ProxyUserDomain = ProxyDomain.Text;
        }

        public void LoadFromRegistry()
        {
            ProxyUserName.Text = m_data.ProxyUserName;
            ProxyPassword.Password = m_data.ProxyPassword;
            ProxyDomain.Text = m_data.ProxyUserDomain;
            ProxyAlwaysAskCreds.IsChecked = m_data.ProxyAlwaysAskCreds;
        }

        private void Edited(object sender, RoutedEventArgs e)
        {
            // Changes made while App.AppInitilizing is true are not counted as user edits.
            if (!App.AppInitilizing) m_data.WasModified = true;
        }
    }
}
