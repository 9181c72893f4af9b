using System;
using System.Windows.Forms;

namespace My2AFCExp
{
    static class Program
    {
        /// <summary>
        /// The start: Form1 is the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
