/*
 * Opens a frmI2CS dialog attached to the given communication interface, then disposes it.
 */
using AnyI2C;

namespace PECMAC125A_DLCT03C20_I2CS
{
    public class MyGUI : GuiInterface
    {
        public void Show(CommInterface com)
        {
            frmI2CS f = new frmI2CS();
            f.Attach(com);
            f.ShowDialog();
            f.Dispose();
        }
    }
}
