/*
 * Settings tab for adding a basic authentication header, backed by the RegistryData passed to the
 * constructor. The three-state check box maps to the header mode: checked is Once, unchecked is
 * DoNotAdd, and the indeterminate state is shown for SmartDetect or any other mode. The two radio
 * buttons, visible only while the box is checked, choose the force flag. LoadFromRegistry fills
 * the controls from the data and SaveToRegistry writes them back, while the handlers mark the data
 * modified only after application start-up.
 */
using System.Windows.Controls;

namespace WebGateTool
{
    /// <summary>
    /// Interaction logic for Headers.xaml
    /// </summary>
    public partial class Headers : UserControl, IRegUIControl
    {
        RegistryData m_data = null;

        public Headers(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }

        public TabItem ParentTab
        {
            get; set;
        }

        public override string ToString()
        {
            return "Headers";
        }

        public string Header
        {
            get { return ToString(); }
        }

        public void SaveToRegistry()
        {
            bool? isChecked = cbAddBasicAuthHeader.IsChecked;

            // An indeterminate check box stores nothing, so SmartDetect stays SmartDetect and the
            // force flag keeps its value.
            if (isChecked.HasValue)
            {
                m_data.AddBasicAuthHeader = (isChecked.Value) ? AddBasicAuthHeaderModes.Once : AddBasicAuthHeaderModes.DoNotAdd;
                m_data.ForceAddBasicAuthHeader = rbG1Add.IsChecked.GetValueOrDefault(false);
            }
        }

        public void LoadFromRegistry()
        {
            switch (m_data.AddBasicAuthHeader)
            {
                case AddBasicAuthHeaderModes.Once:
                    // Checking the box runs cbAddBasicAuthHeader_Checked, which selects
                    // rbG1DoNotAdd; the two lines below then override that with the stored force
                    // flag.
                    cbAddBasicAuthHeader.IsChecked = true;
                    rbG1Add.Visibility = System.Windows.Visibility.Visible;
                    rbG1DoNotAdd.Visibility = System.Windows.Visibility.Visible;

                    rbG1Add.IsChecked = m_data.ForceAddBasicAuthHeader;
                    rbG1DoNotAdd.IsChecked = !m_data.ForceAddBasicAuthHeader;
                    break;
                case AddBasicAuthHeaderModes.DoNotAdd:
                    cbAddBasicAuthHeader.IsChecked = false;
                    rbG1Add.Visibility = System.Windows.Visibility.Collapsed;
                    rbG1DoNotAdd.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case AddBasicAuthHeaderModes.SmartDetect:
                default:
                    cbAddBasicAuthHeader.IsChecked = null;
                    rbG1Add.Visibility = System.Windows.Visibility.Collapsed;
                    rbG1DoNotAdd.Visibility = System.Windows.Visibility.Collapsed;
                    break;
             
            }          
        }

        private void cbAddBasicAuthHeader_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!App.AppInitilizing)
            {
                m_data.WasModified = true;
            }

            rbG1Add.Visibility = System.Windows.Visibility.Visible;
            rbG1DoNotAdd.Visibility = System.Windows.Visibility.Visible;

            // A newly checked box defaults to not forcing the header.
            rbG1DoNotAdd.IsChecked = true;
        }

        private void cbAddBasicAuthHeader_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!App.AppInitilizing)
            {
                m_data.WasModified = true;
            }

            rbG1Add.Visibility = System.Windows.Visibility.Collapsed;
            rbG1DoNotAdd.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!App.AppInitilizing)
            {
                m_data.WasModified = true;
            }
        }
    }
}
