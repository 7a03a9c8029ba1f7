using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    /// <summary>
    /// A utility class with some static methods used to get around some limitations in the WPF framework.
    /// </summary>
    public static class Extension
    {
        /// <summary>
        /// A utility method for loading a WPF UserControl from a given string URI. It currently performs no action.
        /// </summary>
        /// <param name="userControl">The UI control to load</param>
        /// <param name="baseUri">A string representation for the URI of the UI control to load.</param>
        /// <returns>Returns nothing.</returns>
        public static void LoadViewFromUri(this UserControl userControl, string baseUri)
        {
        }

        /// <summary>
        /// Extension method for loading a new UserControl into an existing Window control. It currently performs no action.
        /// </summary>
        /// <param name="userControl">Points to the new UI control to load.</param>
        /// <param name="baseUri">The URI corresponding to the UI control.</param>
        public static void LoadViewFromUri(this Window userControl, string baseUri)
        {
        }
    }
}
