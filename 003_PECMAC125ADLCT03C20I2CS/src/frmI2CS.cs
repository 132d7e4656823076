/*
 * Reads the current of every channel of an I2C device through a CommInterface that the host
 * attaches before it shows the form. Load logs the opening and fills in the default address and
 * port. Each Read click sends an identification command to get the channel count, then one request
 * for all channels, both built by Command. It then lists the currents in amps, or shows a red
 * banner if either request fails.
 */
using System;
using System.Windows.Forms;
using AnyI2C;

namespace PECMAC125A_DLCT03C20_I2CS
{
    public class frmI2CS : Form
    {

        internal GroupBox GroupBox1;
        internal NumericUpDown numAddress;
        internal GroupBox groupBox3;
        internal NumericUpDown numPort;
        internal Button btnReadCh0;
        internal Label lbCurrent;
        internal Label _ERROR;

        /// <summary>
        /// This stays null until Attach runs. Load, FormClosing, the port handler and Read all use
        /// it, so Attach must come before the form is shown.
        /// </summary>
        private CommInterface CommObj = null;

        private System.ComponentModel.IContainer components = null;

        public frmI2CS()
        {
            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }
        private void frmI2CS_Load(object sender, EventArgs e)
        {
            CommObj.LogText("GUI Opened");
            // The NumericUpDown setter throws if the default address falls outside 0 to 127, the
            // range set in InitializeComponent.
            numAddress.Value = CommObj.GetDefaultAddress();
            // Setting Value raises ValueChanged, which passes the port back to SetPort.
            numPort.Value = CommObj.GetPort();
        }

        public void Attach(CommInterface com)
        {
            CommObj = com;
        }

        // A command to the write address (the 7-bit address times 2): 0x92, 0x6A, the command, four
        // parameter bytes, then the low byte of the sum of those seven bytes.
        private byte[] Command(byte Cmd, byte P1, byte P2)
        {
            // numAddress is capped at 127, so doubling it gives at most 254, which fits the byte.
            byte[] data = { (byte)(numAddress.Value * 2), 0x92, 0x6A, Cmd, P1, P2, 0, 0, 0 };
            // Index 0, the address, is left out of the sum, and index 8 holds the result. Byte
            // addition wraps modulo 256 in the default unchecked context. Example: Command(0x01,
            // 1, 4) sums 0x92 + 0x6A + 1 + 1 + 4 = 258, which is stored as 2.
            for (int i = 1; i < 8; i++)
            {
                data[8] += data[i];
            }
            return data;
        }

        private void ReadSensor()
        {
            try
            {
                // Hides the banner left over from an earlier failed read.
                _ERROR.Visible = false;

                // Device identification: the third byte of the 6-byte reply is the channel count.
                byte[] rBytes = CommObj.Send(Command(0x02, 0, 0), 6);
                // If this byte is 0, the second request asks for one byte, the loop never runs,
                // and the label is cleared to an empty string.
                byte Channels = rBytes[2];

                // Current of channel 1 to the last: 3 bytes a channel, in mA with the most
                // significant byte first, then one checksum byte.
                rBytes = CommObj.Send(Command(0x01, 1, Channels), Channels * 3 + 1);
                string Lines = "";
                for (int i = 0; i < Channels; i++)
                {
                    // Example: the bytes 0x00, 0x04, 0xD2 give 1234 mA, which the first channel
                    // shows as "1: 1.234 A".
                    int mA = (rBytes[i * 3] * 0x10000) + (rBytes[i * 3 + 1] * 0x100) + rBytes[i * 3 + 2];
                    Lines += (i + 1) + ": " + (mA / 1000.0).ToString("F3") + " A\n";
                }
                lbCurrent.Text = Lines;
            }
            catch
            {
                // Any exception, a missing or short reply included, shows the banner, and the
                // label keeps the previous reading.
                _ERROR.Visible = true;
            }
        }

        private void btnReadCh0_Click(object sender, EventArgs e)
        {
            ReadSensor();
        }
        private void frmI2CS_FormClosing(object sender, FormClosingEventArgs e)
        {
            CommObj.LogText("GUI Closed");
        }

        private void numPort_ValueChanged(object sender, EventArgs e)
        {
            CommObj.SetPort((byte)numPort.Value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Caps the address at 127 and the port at 4, the ranges that Command and the port handler
        /// depend on, and wires the Read, port, Load and FormClosing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            GroupBox1 = new GroupBox();
            numAddress = new NumericUpDown();
            groupBox3 = new GroupBox();
            numPort = new NumericUpDown();
            btnReadCh0 = new Button();
            lbCurrent = new Label();
            _ERROR = new Label();
            GroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numAddress).BeginInit();
            groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numPort).BeginInit();
            SuspendLayout();
            // 
            // GroupBox1
            // 
            GroupBox1.Controls.Add(numAddress);
            GroupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            GroupBox1.Location = new System.Drawing.Point(12, 12);
            GroupBox1.Name = "GroupBox1";
            GroupBox1.Size = new System.Drawing.Size(161, 68);
            GroupBox1.TabIndex = 0;
            GroupBox1.TabStop = false;
            GroupBox1.Text = "Hardware Address";
            // 
            // numAddress
            // 
            numAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 18.0F, System.Drawing.FontStyle.Bold);
            numAddress.Location = new System.Drawing.Point(11, 21);
            numAddress.Maximum = new decimal(new int[] { 127, 0, 0, 0 });
            numAddress.Name = "numAddress";
            numAddress.Size = new System.Drawing.Size(82, 35);
            numAddress.TabIndex = 0;
            numAddress.TextAlign = HorizontalAlignment.Center;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(numPort);
            groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            groupBox3.Location = new System.Drawing.Point(179, 12);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(120, 68);
            groupBox3.TabIndex = 1;
            groupBox3.TabStop = false;
            groupBox3.Text = "Port";
            // 
            // numPort
            // 
            numPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 18.0F, System.Drawing.FontStyle.Bold);
            numPort.Location = new System.Drawing.Point(11, 21);
            numPort.Maximum = new decimal(new int[] { 4, 0, 0, 0 });
            numPort.Name = "numPort";
            numPort.Size = new System.Drawing.Size(82, 35);
            numPort.TabIndex = 0;
            numPort.TextAlign = HorizontalAlignment.Center;
            numPort.ValueChanged += new EventHandler(numPort_ValueChanged);
            // 
            // btnReadCh0
            // 
            btnReadCh0.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            btnReadCh0.Location = new System.Drawing.Point(335, 24);
            btnReadCh0.Name = "btnReadCh0";
            btnReadCh0.Size = new System.Drawing.Size(249, 29);
            btnReadCh0.TabIndex = 2;
            btnReadCh0.Text = "Read";
            btnReadCh0.UseVisualStyleBackColor = true;
            btnReadCh0.Click += new EventHandler(btnReadCh0_Click);
            // 
            // lbCurrent
            // 
            lbCurrent.AutoSize = true;
            lbCurrent.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            lbCurrent.Location = new System.Drawing.Point(335, 70);
            lbCurrent.Name = "lbCurrent";
            lbCurrent.TabIndex = 3;
            lbCurrent.Text = "---";
            // 
            // _ERROR
            // 
            _ERROR.BackColor = System.Drawing.Color.Red;
            _ERROR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            _ERROR.Location = new System.Drawing.Point(9, 102);
            _ERROR.Name = "_ERROR";
            _ERROR.Size = new System.Drawing.Size(290, 63);
            _ERROR.TabIndex = 4;
            _ERROR.Text = "ERROR: Device did Not Respond";
            _ERROR.Visible = false;
            // 
            // frmI2CS
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new System.Drawing.Size(600, 181);
            Controls.Add(GroupBox1);
            Controls.Add(groupBox3);
            Controls.Add(btnReadCh0);
            Controls.Add(lbCurrent);
            Controls.Add(_ERROR);
            Name = "frmI2CS";
            Text = "PECMAC125A with DLCT03C20 Sensors Control Panel";
            FormClosing += new FormClosingEventHandler(frmI2CS_FormClosing);
            Load += new EventHandler(frmI2CS_Load);
            GroupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)numAddress).EndInit();
            groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)numPort).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
