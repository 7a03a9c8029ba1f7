/*
 * Offers every QcchSslTypes value in a combo box and moves the chosen one between the box and the
 * shared RegistryData. LoadFromRegistry selects the stored value, and SaveToRegistry reads the
 * selection back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    /// <summary>
    /// The SSL or TLS protocol that the WebGate client uses.
    /// </summary>
    public partial class QcchSslType : UserControl, IRegUIControl
    {
        private RegistryData m_data;

        public TabItem ParentTab { get; set; }

        public QcchSslType(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
            // The items are the boxed enum values themselves, so SelectedItem can be set from a
            // QcchSslTypes value and cast straight back to one.
            cbSslType.ItemsSource = Enum.GetValues(typeof(QcchSslTypes));
        }

        public override string ToString()
        {
            return "SSL Type";
        }

        public string Header
        {
            get { return ToString(); }
        }

        public void SaveToRegistry()
        {
            m_data.SslType = (QcchSslTypes)cbSslType.SelectedItem;
        }

        public void LoadFromRegistry()
        {
            cbSslType.SelectedItem = m_data.SslType;
        }

        private void Edited(object sender, RoutedEventArgs e)
        {
            if (!App.AppInitilizing) m_data.WasModified = true;
        }
    }
}
