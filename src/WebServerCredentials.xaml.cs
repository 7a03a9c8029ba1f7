/*
 * A tab for the web server's user name, password, domain and always-ask flag. LoadFromRegistry and
 * SaveToRegistry copy these between the controls and the shared RegistryData. The password goes
 * through the PasswordBox's Password property. Every change handler sets WasModified only while
 * App.AppInitilizing is false. When App.Embedded is set, the view is loaded from a resource URI
 * instead of through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
	/// <summary>
	/// Interaction logic for WebServerCredentials.xaml
	/// </summary>
	public partial class WebServerCredentials : UserControl, IRegUIControl
	{
		public TabItem ParentTab { get; set; }
		private RegistryData m_data;

		public WebServerCredentials(RegistryData data)
		{
			m_data = data;
			if (App.Embedded) this.LoadViewFromUri("/WebGateControl;component/webservercredentials.xaml");
			else InitializeComponent();
		}

		/// <summary>
		/// Hidden keeps the layout space. SaveToRegistry still reads this checkbox's state.
		/// </summary>
		public void HideAlwasyAskCheckBox()
		{
			WebServerAlwaysAskCreds.Visibility = Visibility.Hidden;
		}

		public override string ToString()
		{
			return "Web Server Credentials";
		}

		public string Header { get { return this.ToString(); } }

		/// <summary>
		/// A null IsChecked counts as false. The text fields are copied as they are, and empty
		/// values are accepted without a check.
		/// </summary>
		public void SaveToRegistry()
		{
			m_data.IISAlwaysAskCreds = WebServerAlwaysAskCreds.IsChecked.HasValue && WebServerAlwaysAskCreds.IsChecked.Value;

			m_data.IISUserName = WebServerUserName.Text;
			m_data.IISPassword = WebServerPassword.Password;
			m_data.IISUserDomain = WebServerDomain.Text;
		}
        
		public void LoadFromRegistry()
		{
			WebServerUserName.Text = m_data.IISUserName;
			WebServerPassword.Password = m_data.IISPassword;
			WebServerDomain.Text = m_data.IISUserDomain;

			WebServerAlwaysAskCreds.IsChecked = m_data.IISAlwaysAskCreds;
		}

		private void WebServerAlwaysAskCreds_Unchecked(object sender, RoutedEventArgs e)
		{
			if (!App.AppInitilizing) m_data.WasModified = true;
		}

		private void WebServerAlwaysAskCreds_Checked(object sender, RoutedEventArgs e)
		{
			if (!App.AppInitilizing) m_data.WasModified = true;
		}

		private void TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!App.AppInitilizing) m_data.WasModified = true;
		}

		/// <summary>
		/// PasswordBox raises PasswordChanged as a plain routed event rather than TextChanged, so
		/// it needs its own handler.
		/// </summary>
		private void PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (!App.AppInitilizing) m_data.WasModified = true;
		}
	}
}
