/*
 * Moves the Shared Login Module's user agent, embedded-browser choice and authentication timeout
 * between its controls and the shared RegistryData. It also has a handler that refuses typed text
 * that is not a number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WebGateTool
{
    /// <summary>
    /// The Shared Login Module's settings.
    /// </summary>
    public partial class SLMSettingsControl : UserControl, IRegUIControl
    {
        private RegistryData m_data;

        public TabItem ParentTab { get; set; }

        public SLMSettingsControl(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }

        public override string ToString()
        {
            return "Shared Login Module";
        }

        public string Header
        {
            get { return ToString(); }
        }

        public void SaveToRegistry()
        {
            m_data.SLMUserAgent = tSLMUserAgent.Text;
            // A check box in the unset (null) state is saved as false.
            m_data.SLMEmbededBrowser = cbSLMEmbededBrowser.IsChecked ?? false;
            m_data.SLMAuthenticationTimeout = tSLMAuthenticationTimeout.Text;
        }

        public void LoadFromRegistry()
        {
            tSLMUserAgent.Text = m_data.SLMUserAgent;
            cbSLMEmbededBrowser.IsChecked = m_data.SLMEmbededBrowser;
            tSLMAuthenticationTimeout.Text = m_data.SLMAuthenticationTimeout;
        }

        /// <summary>
        /// Lets only numbers be typed into the timeout, as in the connection timeout.
        /// </summary>
        private void DigitsOnly(object sender, TextCompositionEventArgs e)
        {
            // Each piece of typed text is checked on its own: "7" passes, while "a" or "-" is
            // marked handled and dropped. Because the box's whole value is never checked here, it
            // can still grow past Int32's range.
            e.Handled = !Int32.TryParse(e.Text, out _);
        }

        private void Edited(object sender, RoutedEventArgs e)
        {
            // Changes made while App.AppInitilizing is true are not counted as user edits.
            if (!App.AppInitilizing) m_data.WasModified = true;
        }
    }
}
