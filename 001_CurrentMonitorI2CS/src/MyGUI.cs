/*
 * Shows a modal frmI2CS dialog attached to the supplied communication interface, then disposes it.
 */
using System.Windows.Forms;

using AnyI2C;

namespace CurrentMonitor_I2CS
{
    public class MyGUI : GuiInterface
    {
        public void Show(CommInterface com)
        {
            frmI2CS dlg = new frmI2CS();
            dlg.Attach(com);
            dlg.ShowDialog();
            // Modal forms are not disposed on close, so this releases the form's resources.
            dlg.Dispose();

        }
    }
}
