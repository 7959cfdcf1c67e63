using System;
using System.Windows.Forms;

namespace MiteNia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The context reads MsgTable.MsgHash while it builds the tray menu
            MsgTable.Load(SCSUtilities.SetUILang());
            Application.Run(new SCSApplicationContext());
        }
    }
}
