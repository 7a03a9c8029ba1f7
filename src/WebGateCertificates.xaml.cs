/*
 * A tab with three client-certificate slots: not-specified, interactive and non-interactive. Each
 * slot has a checkbox, a text block showing the chosen certificate's subject, and a select button.
 * LoadFromRegistry pushes the certificates and use flags from the shared RegistryData into the
 * controls. Picking a certificate stores it in RegistryData at once. SaveToRegistry writes back
 * only the three use flags. The checkbox handlers show or collapse each slot's grid. The handlers
 * set WasModified only while App.AppInitilizing is false, so values filled in during loading do
 * not count as user edits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography.X509Certificates;

namespace WebGateTool
{
	/// <summary>
	/// Interaction logic for WebGateCertificates.xaml
	/// </summary>
	public partial class WebGateCertificates : UserControl, IRegUIControl
	{
		private const string DEFAULT_MESSAGE = "Please select the certificate.";

		public TabItem ParentTab { get; set; }
		private RegistryData m_data;

		public WebGateCertificates(RegistryData data)
		{
			m_data = data;
			if (App.Embedded) this.LoadViewFromUri("/WebGateControl;component/webgatecertificates.xaml");
			else InitializeComponent();
		}

		/// <summary>
		/// Moves the non-interactive panel into the first grid row and replaces its checkbox label.
		/// </summary>
		public void UpdateNonInteractiveModeCheckBoxContent(string content)
        {
            PanelNonInteractive.SetValue(Grid.RowProperty, 0);
            cbNonInteractive.Content = content;            
        }

		public void HideInteractiveModeCheckBox()
		{
			// Hidden rather than Collapsed, so the panel keeps its layout space.
			PanelInteractive.Visibility = Visibility.Hidden;
		}

        public void HideNotSpecifyModeCheckBox()
        {
            PanelNotSpecify.Visibility = Visibility.Hidden;
        }

        public override string ToString()
		{
			return "WebClient certificates";
		}

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			var chb = (CheckBox)sender;

			// Dispatches on the sender's x:Name. A checkbox with any other name only marks the
			// data modified.
			switch (chb.Name)
			{
                case "cbNotSpecify":
                    this.GridNotSpecify.Visibility = Visibility.Visible;
                    break;

                case "cbInteractive":
					this.GridInteractive.Visibility = Visibility.Visible;
					break;

				case "cbNonInteractive":
					this.GridNonInteractive.Visibility = Visibility.Visible;
					break;
			}

			if (!App.AppInitilizing) m_data.WasModified = true;
		}

		private void CheckBox_Unhecked(object sender, RoutedEventArgs e)
		{
			var chb = (CheckBox)sender;

			switch (chb.Name)
			{
                case "cbNotSpecify":
                    this.GridNotSpecify.Visibility = Visibility.Collapsed;
                    break;

                case "cbInteractive":
					this.GridInteractive.Visibility = Visibility.Collapsed;
					break;

				case "cbNonInteractive":
					this.GridNonInteractive.Visibility = Visibility.Collapsed;
					break;
			}

			if (!App.AppInitilizing) m_data.WasModified = true;
		}

		private string GetDataFromCert(X509Certificate cert)
		{
			return cert == null ? "" : cert.Subject;
		}

		/// <summary>
		/// Opens the picker, filtered as m_data.ShouldFilterCertificates says, and updates the text
		/// block only when a certificate comes back. The returned value, null included, is what the
		/// select handlers store in the slot.
		/// </summary>
		private X509Certificate PerformSelectCertificate(TextBlock tbForResult)
		{
			var cert = CertLib.GetClientCertificatesFromInteractiveUser(m_data.ShouldFilterCertificates);
			
			if (cert != null)
			{
				tbForResult.Text = this.GetDataFromCert(cert);
			}

			if (!App.AppInitilizing) m_data.WasModified = true;

			return cert;
		}

        private void SelectNotSpecifyCertificate(object sender, RoutedEventArgs e)
        {
            m_data.CertificateForNotspecifyMode = this.PerformSelectCertificate(this.tbNotSpecify);
        }

        private void SelectInteractiveCertificate(object sender, RoutedEventArgs e)
		{
			m_data.CertificateForInteractiveMode = this.PerformSelectCertificate(this.tbInteractive);
		}

		private void SelectNotInteractiveCertificate(object sender, RoutedEventArgs e)
		{
			m_data.CertificateForNoninteractiveMode = this.PerformSelectCertificate(this.tbNonInteractive);
		}

		public string Header { get { return this.ToString(); } }

		/// <summary>
		/// A slot without a certificate is forced unchecked, so it cannot be saved as in use. For
		/// example, if cbInteractive is checked but CertificateForInteractiveMode is null, the box
		/// is cleared and false is returned. An indeterminate (null) IsChecked also counts as
		/// false.
		/// </summary>
		private bool IsActive(CheckBox cb, X509Certificate cert)
		{
			if (cert == null) cb.IsChecked = false;

			if (cb.IsChecked.HasValue)
				return cb.IsChecked.Value;
			return false;
		}

		/// <summary>
		/// The certificates themselves are already in m_data from selection, so only the use flags
		/// are written here.
		/// </summary>
		public void SaveToRegistry()
		{
            m_data.UseDefaultCertificate = this.IsActive(this.cbNotSpecify, m_data.CertificateForNotspecifyMode);
            m_data.UseInteractiveCertificate = this.IsActive(this.cbInteractive, m_data.CertificateForInteractiveMode);
			m_data.UseNoninteractiveCertificate = this.IsActive(this.cbNonInteractive, m_data.CertificateForNoninteractiveMode);
		}

		/// <summary>
		/// With a certificate, the checkbox follows the stored flag and shows the subject. Without
		/// one, the box is unchecked whatever the flag says, and the prompt text is shown.
		/// </summary>
		private void PerformUpdateUI(CheckBox cb, TextBlock tb, X509Certificate cert, bool useFlag)
		{
            if (cert != null)
			{
				cb.IsChecked = useFlag;
                tb.Text = this.GetDataFromCert(cert);
			}
			else
			{
				cb.IsChecked = false;
				tb.Text = DEFAULT_MESSAGE;
			}
		}
        
		public void LoadFromRegistry()
		{
            this.PerformUpdateUI(this.cbNotSpecify, this.tbNotSpecify, m_data.CertificateForNotspecifyMode, m_data.UseDefaultCertificate);
			this.PerformUpdateUI(this.cbInteractive, this.tbInteractive, m_data.CertificateForInteractiveMode, m_data.UseInteractiveCertificate);
			this.PerformUpdateUI(this.cbNonInteractive, this.tbNonInteractive, m_data.CertificateForNoninteractiveMode, m_data.UseNoninteractiveCertificate);
		}
	}
}
