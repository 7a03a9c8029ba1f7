/*
 * A tab for the log setting. A checkbox shows or collapses the log-settings panel, and a text box
 * holds the folder path, filled by hand or with a folder browser. LoadFromRegistry and
 * SaveToRegistry move MakeLog and LogPath between these controls and the shared RegistryData.
 * Edits set WasModified only while the app is not initializing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace WebGateTool
{
	/// <summary>
	/// Interaction logic for WebGateLog.xaml
	/// </summary>
	public partial class WebGateLog : System.Windows.Controls.UserControl, IRegUIControl
	{
		public TabItem ParentTab { get; set; }
		private RegistryData m_data;

		public WebGateLog(RegistryData data)
		{
			m_data = data;
			this.InitializeComponent();
		}

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			WriteWebClietLogSettings.Visibility = Visibility.Visible;
			if (!App.AppInitilizing) m_data.WasModified = true;
		}

		private void CheckBox_Unhecked(object sender, RoutedEventArgs e)
		{
			WriteWebClietLogSettings.Visibility = Visibility.Collapsed;
			if (!App.AppInitilizing) m_data.WasModified = true;
		}

		public override string ToString()
		{
			return "WebClient Log";
		}

		public string Header { get { return this.ToString(); } }

		/// <summary>
		/// MakeLog is stored before the check. With logging on and an empty path,
		/// EmptyInputException carries the text box and parent tab, so the caller can point at
		/// them. LogPath keeps its old value in that case.
		/// </summary>
		public void SaveToRegistry()
		{
			m_data.MakeLog = WriteWebClietLog.IsChecked.HasValue && WriteWebClietLog.IsChecked.Value;

			if (string.IsNullOrEmpty(WebGateLogPath.Text) && m_data.MakeLog)
				throw new EmptyInputException("WebGate log path cannot be empty.", this.WebGateLogPath, this.ParentTab);
			m_data.LogPath = WebGateLogPath.Text;
		}
        
		public void LoadFromRegistry()
		{
			WebGateLogPath.Text = m_data.LogPath;
			WriteWebClietLog.IsChecked = m_data.MakeLog;
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			// The dialog starts at the current path. Cancelling leaves the text as it was.
			var d = new FolderBrowserDialog();
			d.SelectedPath = WebGateLogPath.Text;
			if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				WebGateLogPath.Text = d.SelectedPath;
		}

		private void WebGateLogPath_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (!App.AppInitilizing) m_data.WasModified = true;
		}
	}
}
