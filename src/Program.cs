/*
 * Turns on visual styles, then runs the main form, passing it the first command-line argument when
 * there is one; any further arguments are ignored.
 */
using System;
using System.Windows.Forms;

namespace iTunesCleanList
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            if (args.Length > 0)
                Application.Run(new frmMain(args[0]));
            else
                Application.Run(new frmMain());
        }
    }
}
