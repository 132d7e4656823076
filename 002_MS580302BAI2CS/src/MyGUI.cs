/*
 * Opens the control panel modally on the given interface and disposes it once closed.
 */
using System.Windows.Forms;
using AnyI2C;

namespace MS5803_02BA_I2CS
{
    public class MyGUI : GuiInterface
    {

        public void Show(CommInterface com)
        {
            frmI2CS GUI = new frmI2CS();
            GUI.Attach(com);
            GUI.ShowDialog();
            GUI.Dispose();
        }
    }
}
