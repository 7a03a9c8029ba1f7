/*
 * Hosts the settings panels and moves values between them and one shared RegistryData. Loading
 * reads the store first and then lets each panel pull its values; saving lets each panel push its
 * values and then writes the store. Save and close both turn an EmptyInputException into a jump to
 * the offending tab and control. Closing with unsaved changes asks whether to save, discard or
 * stay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WebGateTool
{
    public partial class MainWindow
    {
        /// <summary>
        /// Panels in the order BuildForm links them; load and save walk this list in that order.
        /// </summary>
        private List<IRegUIControl> m_regUiControlses;
        private RegistryData m_data;

        public RegistryData Data => m_data;

        public MainWindow(RegistryData data)
        {
            InitializeComponent();
            m_regUiControlses = new List<IRegUIControl>();
            m_data = data;
            try
            {
                // Held true while panels are built and first loaded, and reset in the finally
                // block even if one of them throws.
                App.AppInitilizing = true;
                BuildForm();
            }
            finally 
            {
                App.AppInitilizing = false;
            }
        }

        private void BuildForm()
        {
            MakeLinking(new Proxy(m_data), gbProxy, tab2);
            MakeLinking(new ProxyCredentials(m_data), gbProxyCredentials, tab2);
            MakeLinking(new QcchSslType(m_data), gbQcchSslType, tab1);
            MakeLinking(new WebGateCertificates(m_data), gbWebGateCertificates, tab1);
            MakeLinking(new WebGateLog(m_data), gbWebGateLog, tab3);
            MakeLinking(new WebServerCredentials(m_data), gbWebServerCredentials, tab1);
            MakeLinking(new GeneralHTTPSettings(m_data), gbGeneralHTTPSettings, tab1);
            MakeLinking(new Headers(m_data), gbAddBasicAuthHeader, tab1);
            MakeLinking(new SLMSettingsControl(m_data), SLMSettingsGroupBox, tab5);
            // Loads only after every panel is linked, so each one receives the stored values.
            DoLoadForEach();
        }

        /// <summary>
        /// Registers the panel for load and save, places it in the group box under its own header
        /// and records the tab that holds it.
        /// </summary>
        private void MakeLinking(IRegUIControl control, GroupBox parrent, TabItem parrentTab)
        {
            m_regUiControlses.Add(control);
            parrent.Content = control;
            parrent.Header = control.Header;
            control.ParentTab = parrentTab;
        }
        
        private void MakeSaving(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("The settings will be saved. Press OK to continue.", "Save", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                try
                {
                    DoSaveForEach();
                    MessageBox.Show("The settings were saved successfully.", "Save", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Save", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (ex is EmptyInputException newEx)
                    {
                        newEx.TabItem.IsSelected = true;
                        // Focus is invoked through the dispatcher at Input priority, so work
                        // already queued at higher priority runs first.
                        Dispatcher.Invoke(new Func<bool>(newEx.Control.Focus), DispatcherPriority.Input);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the store and all panels after confirmation, discarding unsaved edits.
        /// </summary>
        private void MakeRestoring(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("The settings will be restored from registry. Press OK to continue.", "Restore",
                        MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                try
                {
                    DoLoadForEach();
                    MessageBox.Show("The settings were restored successfully.", "Restore", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Restore", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        
        /// <summary>
        /// Panels push their values before SaveData writes the store; if a panel throws, later
        /// panels and SaveData do not run.
        /// </summary>
        private void DoSaveForEach()
        {
           m_regUiControlses.ForEach(x => x.SaveToRegistry());
           m_data.SaveData();
        }

        private void DoLoadForEach()
        {
            m_data.LoadData();
            m_regUiControlses.ForEach(x => x.LoadFromRegistry());
            // Cleared after the panels load so values set while loading do not count as unsaved
            // edits.
            m_data.WasModified = false;
            // Setting null first forces bindings to re-read m_data; assigning the same instance
            // again would not raise a change.
            DataContext = null;
            DataContext = m_data;
        }

        /// <summary>
        /// Asks only when WasModified is set. Yes saves and closes, keeping the window open if
        /// saving fails; No closes without saving; Cancel keeps it open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Data.WasModified)
            {
                var dialogResult = MessageBox.Show("Do you want to save unsaved data?", "Close",
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (dialogResult)
                {
                    case MessageBoxResult.Yes:
                        //try save
                        try
                        {
                            DoSaveForEach();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "Save", MessageBoxButton.OK, MessageBoxImage.Error);
                            e.Cancel = true;

                            if (ex is EmptyInputException newEx)
                            {
                                newEx.TabItem.IsSelected = true;
                                Dispatcher.Invoke(new Func<bool>(newEx.Control.Focus), DispatcherPriority.Input);
                            }
                        }

                        break;

                    case MessageBoxResult.Cancel:
                        //cancel closing
                        e.Cancel = true;
                        break;
                }
            }
        }
    }
}
