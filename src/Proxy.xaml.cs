/*
 * Connects the proxy tab's checkboxes and text boxes to the shared RegistryData object.
 * LoadFromRegistry fills the controls from the data, and SaveToRegistry writes them back. On an
 * empty required field, SaveToRegistry throws EmptyInputException with that box and ParentTab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WebGateTool
{
    /// <summary>
    /// The proxy that the WebGate client connects through.
    /// </summary>
    public partial class Proxy : UserControl, IRegUIControl
    {
        private RegistryData m_data;

        public TabItem ParentTab { get; set; }

        public Proxy(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }

        public override string ToString()
        {
            return "Proxy";
        }

        public string Header
        {
            get { return ToString(); }
        }

        /// <summary>
        /// The address and the port are required only while the proxy is in use.
        /// </summary>
        public void SaveToRegistry()
        {
            // The three flags are stored before validation, so they remain written even when an
            // exception follows for an empty address or port.
            m_data.UseProxy = cbUseProxy.IsChecked ?? false;
            m_data.UseIEProxy = cbUseIEProxy.IsChecked ?? false;
            m_data.BypassProxy = cbBypassProxy.IsChecked ?? false;

            if (m_data.UseProxy && String.IsNullOrEmpty(tProxyUrl.Text))
            {
                throw new EmptyInputException("The proxy address cannot be empty.", tProxyUrl, ParentTab);
            }

            if (m_data.UseProxy && String.IsNullOrEmpty(tProxyPort.Text))
            {
                throw new EmptyInputException("The proxy port cannot be empty.", tProxyPort, ParentTab);
            }

            // Reached only after validation passes; with the proxy off, empty text is stored as it
            // is.
            m_data.ProxyUrl = tProxyUrl.Text;
            m_data.ProxyPort = tProxyPort.Text;
        }

        public void LoadFromRegistry()
        {
            cbUseProxy.IsChecked = m_data.UseProxy;
            cbUseIEProxy.IsChecked = m_data.UseIEProxy;
            cbBypassProxy.IsChecked = m_data.BypassProxy;
            tProxyUrl.Text = m_data.ProxyUrl;
            tProxyPort.Text = m_data.ProxyPort;
        }

        /// <summary>
        /// Lets only numbers be typed into the port, as in the connection timeout.
        /// </summary>
        private void DigitsOnly(object sender, TextCompositionEventArgs e)
        {
            // Each typed chunk must parse as an Int32: "8" passes, while "a" or "." sets Handled
            // and is dropped.
            e.Handled = !Int32.TryParse(e.Text, out _);
        }

        private void Edited(object sender, RoutedEventArgs e)
        {
            // Changes made while the app is still initializing, such as loading values into the
            // controls, do not mark the data modified.
            if (!App.AppInitilizing) m_data.WasModified = true;
        }
    }
}
