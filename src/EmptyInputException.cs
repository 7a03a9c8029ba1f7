/*
 * Exception for an empty required input, carrying the control and tab that MainWindow's save paths
 * select and focus.
 */
using System;
using System.Windows.Controls;

namespace WebGateTool
{
    public class EmptyInputException : Exception
    {
        public Control Control { get; set; }
        public TabItem TabItem { get; set; }

        public EmptyInputException(string message, Control control, TabItem tabItem) : base(message)
        {
            Control = control;
            TabItem = tabItem;
        }
    }
}
