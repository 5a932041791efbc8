using System;
using System.Windows.Forms;

namespace IntegracaoB2B
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            // DPI and rendering defaults must be set before the first form is created.
#if !NETFRAMEWORK
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormPrincipal());
        }
    }
}
