/*
 * Shows a modal panel that reads one pressure and temperature sample from a sensor through the
 * host's CommInterface. The host attaches the interface first. Load then logs, fills the address
 * and port boxes from the interface, and hands port changes back through SetPort. Pressing Read
 * runs ReadSensor, which resets the device, triggers and reads two 24-bit conversions, reads six
 * 16-bit calibration words, and applies first- and second-order compensation before writing the
 * two value labels. A missing or short reply, or any other exception, shows the red error banner
 * instead.
 */
using System;
using System.Windows.Forms;
using AnyI2C;

namespace MS5803_02BA_I2CS
{
    public class frmI2CS : Form
    {

        internal GroupBox groupBox3;
        internal GroupBox groupBox4;
        internal NumericUpDown numPort;
        internal Label label3;
        internal Label label1;
        internal Label lbT;
        internal Label lbP;
        internal GroupBox GroupBox1;
        internal GroupBox GroupBox2;
        internal NumericUpDown numAddress;
        internal Label _ERROR;
        internal Button btnReadCh0;
        


        /// <summary>
        /// Set only by Attach and null until then, so Load, FormClosing and port changes need
        /// Attach to run before the form is shown.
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
            // Setting numPort.Value below raises ValueChanged when the value differs, which passes
            // the same port back through SetPort. A port above 4 or an address above 255 exceeds
            // the box Maximum and throws.
            numAddress.Value = CommObj.GetDefaultAddress();
            numPort.Value = CommObj.GetPort();
        }

        public void Attach(CommInterface com)
        {
            CommObj = com;
        }
        /// <summary>
        /// Doubles the address and sets bit 0 for reads, so the default 119 gives 238 for writes
        /// and 239 for reads. Above 127 the doubled decimal no longer fits a byte and the cast
        /// throws, which ReadSensor's catch turns into the banner.
        /// </summary>
        private byte GetAddress(bool Read)
        {
            //return base address for read/write control
            if (Read)
            {
                return (byte)((numAddress.Value * 2) + 1);
            }
            else return (byte)(numAddress.Value * 2);
        }

        private string ReadSensor()
        {
            //for floats we need the results and the C values
            try
            {
                // Hides the banner left by an earlier failed read before trying again.
                _ERROR.Visible = false;
                byte Address = GetAddress(false);
                

                byte[] rBytes;

                // A count of 0 is passed where no reply is used, while the 3- and 2-byte reads
                // below check the reply length against their count.
                rBytes = CommObj.Send(new byte[] { Address, 0x1E }, 0); //reset the device
                // Each command is followed by a pause before its result is read: one second after
                // the reset and the pressure step, 100 ms after the temperature step.
                System.Threading.Thread.Sleep(1000);

                double D1 = 0;
                double D2 = 0;

                double SENST1 = 0;
                double OFFT1 = 0;
                double TCS = 0;
                double TCO = 0;
                double TREF = 0;
                double TEMPSENS = 0;

                double dT = 0;

                double OFF = 0;
                double SENS = 0;

                double T2 = 0;
                double OFF2 = 0;
                double SENS2 = 0;

                //Convert pressure
                //read ADC result
                rBytes = CommObj.Send(new byte[] { Address, 0x40 }, 0);
                System.Threading.Thread.Sleep(1000);
                // Reads back the pressure result as D1, and the same pattern below reads D2 for
                // temperature.
                rBytes = CommObj.Send(new byte[] { Address, 0x00 }, 3);
                if (rBytes != null)
                {
                    if (rBytes.Length == 3)
                    {
                        // Assembles a 24-bit big-endian ADC result. For example, 0x12 0x34 0x56
                        // gives 1193046. A null reply or one that is not three bytes throws, and
                        // the banner shows.
                        D1 = (rBytes[0] * 0x10000) + (rBytes[1] * 0x100) + rBytes[2];
                    }
                    else throw new Exception("Short reply");

                }
                else throw new Exception("No reply");


                //Convert temperature
                //read ADC result
                rBytes = CommObj.Send(new byte[] { Address, 0x50 }, 0);
                System.Threading.Thread.Sleep(100);
                rBytes = CommObj.Send(new byte[] { Address, 0x00 }, 3);
                if (rBytes != null)
                {
                    if (rBytes.Length == 3)
                    {
                        D2 = (rBytes[0] * 0x10000) + (rBytes[1] * 0x100) + rBytes[2];
                    }
                    else throw new Exception("Short reply");

                }
                else throw new Exception("No reply");


                //read calibration values
                //Read storage area for calibration constants
                //C1
                rBytes = CommObj.Send(new byte[] { Address, 0xA2 }, 2);
                if (rBytes != null)
                {
                    if (rBytes.Length == 2)
                    {
                        // Calibration words are 16-bit big-endian. A missing or short reply throws,
                        // as the ADC results do.
                        SENST1 = (rBytes[0] * 0x100) + rBytes[1];
                    }
                    else throw new Exception("Short reply");

                }
                else throw new Exception("No reply");

                //C2
                rBytes = CommObj.Send(new byte[] { Address, 0xA4 }, 2);
                if (rBytes != null)
                {
                    if (rBytes.Length == 2)
                    {
                        OFFT1 = (rBytes[0] * 0x100) + rBytes[1];
                    }
                    else throw new Exception("Short reply");

                }
                else throw new Exception("No reply");

                //C3
                rBytes = CommObj.Send(new byte[] { Address, 0xA6 }, 2);
                if (rBytes != null)
                {
                    if (rBytes.Length == 2)
                    {
                        TCS = (rBytes[0] * 0x100) + rBytes[1];
                    }
                    else throw new Exception("Short reply");
                }
                else throw new Exception("No reply");

                //C4
                rBytes = CommObj.Send(new byte[] { Address, 0xA8 }, 2);
                if (rBytes != null)
                {
                    if (rBytes.Length == 2)
                    {
                        TCO = (rBytes[0] * 0x100) + rBytes[1];
                    }
                    else throw new Exception("Short reply");
                }
                else throw new Exception("No reply");

                //C5
                rBytes = CommObj.Send(new byte[] { Address, 0xAA }, 2);
                if (rBytes != null)
                {
                    if (rBytes.Length == 2)
                    {
                        TREF = (rBytes[0] * 0x100) + rBytes[1];
                    }
                    else throw new Exception("Short reply");

                }
                else throw new Exception("No reply");

                //C6
                rBytes = CommObj.Send(new byte[] { Address, 0xAC }, 2);
                if (rBytes != null)
                {
                    if (rBytes.Length == 2)
                    {
                        TEMPSENS = (rBytes[0] * 0x100) + rBytes[1];
                    }
                    else throw new Exception("Short reply");

                }
                else throw new Exception("No reply");

                //calculate 1st order pressure and temperature (MS5803 1st order algorithm)
                dT = (D2 - (TREF * 0x100));
                // For example, D2 = 8000000, C5 = 30000 and C6 = 28000 give dT = 320000, and pTEMP
                // is then about 2000 + 1068.12 = 3068.12, shown as 30.68.
                double pTEMP = 2000 + ((dT * TEMPSENS) / (Math.Pow(2, 23)));

                // OFF and SENS scale the calibration words by powers of two and correct them by
                // dT. Doubles keep products such as C2 times 2^17 from overflowing 32-bit
                // integers.
                OFF = ((OFFT1 * Math.Pow(2, 17)) + ((TCO * dT) / (Math.Pow(2, 6))));

                SENS = ((SENST1 * Math.Pow(2, 16)) + ((TCS * dT) / (Math.Pow(2, 7))));

                // 2nd order temperature compensation (MS5803 2nd order algorithm)
                if (pTEMP > 2000)
                {
                    // Above 2000, that is 20.00 degrees, no second-order correction is applied.
                    T2 = 0;
                    OFF2 = 0;
                    SENS2 = 0;
                }
                else if (pTEMP <= 2000)
                {
                    // For example, pTEMP = 1000 gives (1000 - 2000)^2 = 1000000, so OFF2 = 3812500
                    // and SENS2 = 2000000.
                    T2 = (dT * dT) / (Math.Pow(2, 31));

                    OFF2 = 61 * (pTEMP - 2000) * (pTEMP - 2000) / 16;

                    SENS2 = (2 * (pTEMP - 2000) * (pTEMP - 2000));

                    // Below -1500 a further squared term is added to both corrections.
                    if (pTEMP < -1500)
                    {
                        OFF2 += (20 * (pTEMP + 1500) * (pTEMP + 1500));
                        SENS2 += (12 * (pTEMP + 1500) * (pTEMP + 1500));
                    }
                }

                double dTEMP = pTEMP - T2;

                OFF = OFF - OFF2;

                SENS = SENS - SENS2;

                // Pressure scales D1 by SENS, subtracts OFF, and divides by 2^21 and 2^15, and the
                // 0.01 factor gives the figure shown beside the mbar label. Temperature is held in
                // hundredths, so dividing by 100 gives the figure for the C label.
                double dP = (((D1 * SENS) / (Math.Pow(2, 21)) - OFF) / (Math.Pow(2, 15))) * 0.01;
                
                lbP.Text = dP.ToString("F2");
                lbT.Text = (dTEMP / 100).ToString("F2");
               

            }
            catch
            {
                // Every failure lands here, including the throws from null or short replies and
                // from the address cast, and only shows the banner.
                _ERROR.Visible = true;
            }
            return "Error";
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
            // Every change of the box reaches the interface, including the one raised during Load.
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
        /// Sets numAddress to start at 119 within 0 to 255 and limits numPort to 0 to 4. The Load,
        /// FormClosing, ValueChanged and Click handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox3 = new GroupBox();
            groupBox4 = new GroupBox();
            numPort = new NumericUpDown();
            label3 = new Label();
            label1 = new Label();
            lbT = new Label();
            lbP = new Label();
            GroupBox1 = new GroupBox();
            GroupBox2 = new GroupBox();
            numAddress = new NumericUpDown();
            _ERROR = new Label();
            btnReadCh0 = new Button();
            groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numPort).BeginInit();
            GroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numAddress).BeginInit();
            SuspendLayout();
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(groupBox4);
            groupBox3.Controls.Add(numPort);
            groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            groupBox3.Location = new System.Drawing.Point(179, 12);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(120, 68);
            groupBox3.TabIndex = 563;
            groupBox3.TabStop = false;
            groupBox3.Text = "Port";
            // 
            // groupBox4
            // 
            groupBox4.Location = new System.Drawing.Point(372, 84);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new System.Drawing.Size(200, 52);
            groupBox4.TabIndex = 487;
            groupBox4.TabStop = false;
            groupBox4.Text = "GroupBox2";
            // 
            // numPort
            // 
            numPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 18.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numPort.Location = new System.Drawing.Point(11, 21);
            numPort.Maximum = new decimal(new int[] { 4, 0, 0, 0 });
            numPort.Name = "numPort";
            numPort.Size = new System.Drawing.Size(82, 35);
            numPort.TabIndex = 490;
            numPort.TextAlign = HorizontalAlignment.Center;
            numPort.ValueChanged += new EventHandler(numPort_ValueChanged);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            label3.Location = new System.Drawing.Point(476, 138);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(18, 16);
            label3.TabIndex = 559;
            label3.Text = "C";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            label1.Location = new System.Drawing.Point(476, 107);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(43, 16);
            label1.TabIndex = 560;
            label1.Text = "mbar";
            // 
            // lbT
            // 
            lbT.AutoSize = true;
            lbT.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            lbT.Location = new System.Drawing.Point(414, 138);
            lbT.Name = "lbT";
            lbT.Size = new System.Drawing.Size(23, 16);
            lbT.TabIndex = 561;
            lbT.Text = "---";
            // 
            // lbP
            // 
            lbP.AutoSize = true;
            lbP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            lbP.Location = new System.Drawing.Point(414, 107);
            lbP.Name = "lbP";
            lbP.Size = new System.Drawing.Size(23, 16);
            lbP.TabIndex = 562;
            lbP.Text = "---";
            // 
            // GroupBox1
            // 
            GroupBox1.Controls.Add(GroupBox2);
            GroupBox1.Controls.Add(numAddress);
            GroupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            GroupBox1.Location = new System.Drawing.Point(12, 12);
            GroupBox1.Name = "GroupBox1";
            GroupBox1.Size = new System.Drawing.Size(161, 68);
            GroupBox1.TabIndex = 556;
            GroupBox1.TabStop = false;
            GroupBox1.Text = "Hardware Address";
            // 
            // GroupBox2
            // 
            GroupBox2.Location = new System.Drawing.Point(372, 84);
            GroupBox2.Name = "GroupBox2";
            GroupBox2.Size = new System.Drawing.Size(200, 52);
            GroupBox2.TabIndex = 487;
            GroupBox2.TabStop = false;
            GroupBox2.Text = "GroupBox2";
            // 
            // numAddress
            // 
            numAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 18.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numAddress.Location = new System.Drawing.Point(11, 21);
            numAddress.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            numAddress.Name = "numAddress";
            numAddress.Size = new System.Drawing.Size(82, 35);
            numAddress.TabIndex = 490;
            numAddress.TextAlign = HorizontalAlignment.Center;
            numAddress.Value = new decimal(new int[] { 119, 0, 0, 0 });
            // 
            // _ERROR
            // 
            _ERROR.BackColor = System.Drawing.Color.Red;
            _ERROR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _ERROR.Location = new System.Drawing.Point(9, 102);
            _ERROR.Name = "_ERROR";
            _ERROR.Size = new System.Drawing.Size(290, 63);
            _ERROR.TabIndex = 557;
            _ERROR.Text = "ERROR: Device did Not Respond";
            _ERROR.Visible = false;
            // 
            // btnReadCh0
            // 
            btnReadCh0.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            btnReadCh0.Location = new System.Drawing.Point(335, 24);
            btnReadCh0.Name = "btnReadCh0";
            btnReadCh0.Size = new System.Drawing.Size(249, 29);
            btnReadCh0.TabIndex = 558;
            btnReadCh0.Text = "Read ";
            btnReadCh0.UseVisualStyleBackColor = true;
            btnReadCh0.Click += new System.EventHandler(btnReadCh0_Click);
            // 
            // frmI2CS
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(600, 181);
            Controls.Add(groupBox3);
            Controls.Add(label3);
            Controls.Add(label1);
            Controls.Add(lbT);
            Controls.Add(lbP);
            Controls.Add(GroupBox1);
            Controls.Add(_ERROR);
            Controls.Add(btnReadCh0);
            Name = "frmI2CS";
            Text = "MS5803_02BA Control Panel";
            FormClosing += new FormClosingEventHandler(frmI2CS_FormClosing);
            Load += new EventHandler(frmI2CS_Load);
            groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)numPort).EndInit();
            GroupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)numAddress).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
