/*
 * Drives the panels of two plug-ins, CurrentMonitor_I2CS and PECMAC125A_DLCT03C20_I2CS, through
 * Panel against a Link at address 42 that answers from fixed replies. Each theory runs once per
 * plug-in type and creates its MyGUI by reflection, as the host does. The tests check the current
 * label, whether the error banner shows, and the link's log of writes and reads.
 */
using System;
using System.Windows.Forms;
using AnyI2C;
using Xunit;

namespace I2CS.Tests
{
    // 001 and 003 read their controllers with the same command set.
    public class CurrentMonitorTests
    {
        // Identification: the third byte, 2, is the channel count. Current: 0x0004D2 = 1234 mA,
        // 0x01E240 = 123456 mA, then a checksum byte.
        private static readonly string[] TwoChannels = { "01 02 02 00 00 00", "00 04 D2 01 E2 40 F9" };

        [Theory]
        [InlineData(typeof(CurrentMonitor_I2CS.MyGUI))]
        [InlineData(typeof(PECMAC125A_DLCT03C20_I2CS.MyGUI))]
        public void ReadShowsEveryChannelInAmps(Type gui)
        {
            // Panel's default action clicks Read once, and the Link hands out its replies in queue
            // order: the identification reply first, then the current reply.
            Panel panel = new Panel((GuiInterface)Activator.CreateInstance(gui), new Link(42, TwoChannels));

            Assert.False(panel.ErrorShown);
            Assert.Equal("1: 1.234 A\n2: 123.456 A\n", panel.Get<Label>("lbCurrent").Text);
            // Write address 42 * 2 = 0x54; checksums 0x92 + 0x6A + 0x02 = 0xFE and
            // 0x92 + 0x6A + 0x01 + 0x01 + 0x02 = 0x100, whose low byte is 0.
            Assert.Equal("GUI Opened\n" +
                "port 0 write: 54 92 6A 02 00 00 00 00 FE\nport 0 read 6: 01 02 02 00 00 00\n" +
                "port 0 write: 54 92 6A 01 01 02 00 00 00\nport 0 read 7: 00 04 D2 01 E2 40 F9\n" +
                "GUI Closed\n", panel.Log.Replace("\r", ""));
        }

        /// <summary>
        /// Address 43 gives the write address 0x56 instead of 0x54, and port 1 isn't port 0; Link
        /// throws on either, so no reply is taken.
        /// </summary>
        [Theory]
        [InlineData(typeof(CurrentMonitor_I2CS.MyGUI), "numAddress", 43)]
        [InlineData(typeof(CurrentMonitor_I2CS.MyGUI), "numPort", 1)]
        [InlineData(typeof(PECMAC125A_DLCT03C20_I2CS.MyGUI), "numAddress", 43)]
        [InlineData(typeof(PECMAC125A_DLCT03C20_I2CS.MyGUI), "numPort", 1)]
        public void NoAnswerShowsTheBanner(Type gui, string box, int value)
        {
            Panel panel = new Panel((GuiInterface)Activator.CreateInstance(gui), new Link(42, TwoChannels), p =>
            {
                p.Get<NumericUpDown>(box).Value = value;
                p.Read();
            });

            Assert.True(panel.ErrorShown);
            Assert.Equal("---", panel.Get<Label>("lbCurrent").Text);
        }

        [Theory]
        [InlineData(typeof(CurrentMonitor_I2CS.MyGUI))]
        [InlineData(typeof(PECMAC125A_DLCT03C20_I2CS.MyGUI))]
        public void ShortReplyShowsTheBanner(Type gui)
        {
            // The second reply has three bytes, where the two-channel read in the first theory
            // took seven.
            Link link = new Link(42, new[] { "01 02 02 00 00 00", "00 04 D2" });

            Assert.True(new Panel((GuiInterface)Activator.CreateInstance(gui), link).ErrorShown);
        }
    }
}
