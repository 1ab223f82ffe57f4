/*
 * Starts the program by running Form1 on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace DOTLCD_DEBUG
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
