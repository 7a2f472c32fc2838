/*
 * Process entry point that passes the command-line arguments to the single-instance manager, which
 * starts the app or reactivates it.
 */
using System;
using System.Windows;

using System.Windows.Interop;
using Microsoft.VisualBasic.ApplicationServices;


namespace IXVEVO.PelnoRex.Zalrilix
{
    public class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            SingleInstanceManager manager = new SingleInstanceManager();
            manager.Run(args);
        }
    }
}
