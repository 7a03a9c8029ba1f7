using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WebGateTool
{
    /// <summary>
    /// Used to configure the HTTP settings of the WebGate - version-independent
    /// </summary>
    public partial class GeneralHTTPSettings : UserControl, IRegUIControl
    {
        /// <summary>
        /// Points to the WebGate's configuration data, and contains methods necessary to get/set the config parameters.
        /// </summary>
        private RegistryData m_data;

        /// <summary>
        /// Passed with the empty-input error so the caller can bring the offending tab forward.
        /// </summary>
        public TabItem ParentTab { get; set; }

        /// <summary>
        /// Constructor. Inits the UI control.
        /// </summary>
        /// <param name="data">Points to the WebGate's configuration data, and contains methods necessary to get/set the config parameters.</param>
        public GeneralHTTPSettings(RegistryData data)
        {
            this.m_data = data;
            InitializeComponent();
        }

        /// <summary>
		/// Overrides the default ToString() method
		/// </summary>
		/// <returns>Returns the name of the Tab that corresponds to this UI control.</returns>
		public override string ToString()
        {
            return "General HTTP Settings";
        }

        /// <summary>
		/// Returns the name of the Tab that corresponds to this UI control.
		/// </summary>
		public string Header
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Extracts the data from the GUI fields and copies it to the registry data structure.
        /// </summary>
        public void SaveToRegistry()
        {
            // IsChecked is a nullable bool; an indeterminate state is stored as false.
            m_data.UserAgent = cbUseDefaultUserAgent.IsChecked ?? false;
            m_data.AcceptCompressedResponse = cbEnableHTTPCompression.IsChecked ?? false;

            // The check boxes are already copied into the data before this throws, so an empty
            // timeout still leaves those two values saved.
            if (String.IsNullOrEmpty(tConnectionTimeout.Text))
            {
                throw new EmptyInputException("The connection timeout cannot be empty.", tConnectionTimeout, ParentTab);
            }

            m_data.ConnectionTimeout = tConnectionTimeout.Text;
        }

        /// <summary>
        /// Fills the GUI fields with data from the the registry data structure.
        /// </summary>
        public void LoadFromRegistry()
        {
            tConnectionTimeout.Text = m_data.ConnectionTimeout;
            cbEnableHTTPCompression.IsChecked = m_data.AcceptCompressedResponse;
            cbUseDefaultUserAgent.IsChecked = m_data.UserAgent;
        }

        /// <summary>
        /// Forces the user to insert only numbers in the connection timeout text box.
        /// </summary>
        private void tConnectionTimeout_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int val = 0;

            // TryParse runs on each typed chunk, so only text that parses as an Int32 is let
            // through; a sign such as "-" alone fails and is blocked, but pasted text bypasses
            // this event.
            if (!Int32.TryParse(e.Text, out val))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets the dirty bit on the registry. This event is triggered when a text box in this GUI has been modified by the user.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Loading sets the text box while the app is initializing, which raises TextChanged;
            // the guard keeps that load from marking the configuration as changed.
            if (!App.AppInitilizing)
                m_data.WasModified = true;
        }

        /// <summary>
        /// Sets the dirty bit on the registry. This event is triggered when a check box in this GUI has been modified by the user.
        /// </summary>
        private void Cb_OnClick(object sender, RoutedEventArgs e)
        {
            // Click fires only on user interaction, not when LoadFromRegistry sets IsChecked, so
            // no initializing guard is needed here.
            m_data.WasModified = true;
        }
    }
}
