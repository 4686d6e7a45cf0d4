/*
 * Starts the Windows Forms application on an STA thread with visual styles enabled and runs
 * MainForm until it closes.
 */
using System;
using System.Windows.Forms;

namespace ModIni
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
