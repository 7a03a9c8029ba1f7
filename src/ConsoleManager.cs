using System.Runtime.InteropServices;

namespace WebGateTool
{
    /// <summary>
    /// Gives this windowed process a console, so that help and errors can be printed.
    /// </summary>
    public static class ConsoleManager
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        public static void Show()
        {
            AllocConsole();
        }
    }
}
