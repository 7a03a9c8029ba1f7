/*
 * Settings panel that MainWindow hosts, loads and saves as a set.
 */
using System.Windows.Controls;

namespace WebGateTool
{
    internal interface IRegUIControl
    {
        void SaveToRegistry();
        void LoadFromRegistry();
        string Header { get;  }
        TabItem ParentTab { get; set; }
    }
}
