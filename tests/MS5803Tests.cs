using System.Windows.Forms;
using AnyI2C;
using MS5803_02BA_I2CS;
using Xunit;

namespace I2CS.Tests
{
    public class MS5803Tests
    {
        // A Read's replies: D1, D2, then C1 to C6 (46372, 43981, 29059, 27842, 31553, 28165).
        private static Link Device(string D2)
        {
            return new Link(118, new[] { "5F 17 C0", D2, "B5 24", "AB CD", "71 83", "6C C2", "7B 41", "6E 05" });
        }

        [Fact]
        public void ReadShowsPressureAndTemperature()
        {
            // D1 = 6232000, D2 = 8387300:
            // dT = 8387300 - 31553 * 2^8 = 309732
            // TEMP = 2000 + dT * 28165 / 2^23 = 3039.93, above 2000: no second order
            // OFF = 43981 * 2^17 + 27842 * dT / 2^6 = 5899420731.1
            // SENS = 46372 * 2^16 + 29059 * dT / 2^7 = 3109351815.3
            // P = (D1 * SENS / 2^21 - OFF) / 2^15 = 101943.42, in hundredths of a mbar
            decimal address = 0;
            Panel panel = new Panel(new MyGUI(), Device("7F FA E4"), p =>
            {
                address = p.Get<NumericUpDown>("numAddress").Value;
                p.Read();
            });

            Assert.Equal(118, address);
            Assert.False(panel.ErrorShown);
            Assert.Equal("1019.43", panel.Get<Label>("lbP").Text);
            Assert.Equal("30.40", panel.Get<Label>("lbT").Text);
            Assert.StartsWith("GUI Opened", panel.Log);
            Assert.EndsWith("GUI Closed\n", panel.Log.Replace("\r", ""));
        }

        [Fact]
        public void ReadBelow20CAppliesSecondOrder()
        {
            // D2 = 7950000: dT = -127568, TEMP = 1571.69 (first order alone: 987.46 mbar, 15.72 C)
            // T2 = dT^2 / 2^31 = 7.58, so TEMP = 1564.11
            // OFF2 = 61 * (TEMP - 2000)^2 / 2^4 = 699412.0, so OFF = 5708482153.5
            // SENS2 = 2 * (TEMP - 2000)^2 = 366904.6, so SENS = 3009707561.5
            // P = (6232000 * SENS / 2^21 - OFF) / 2^15 = 98733.91
            Panel panel = new Panel(new MyGUI(), Device("79 4E B0"));

            Assert.Equal("987.34", panel.Get<Label>("lbP").Text);
            Assert.Equal("15.64", panel.Get<Label>("lbT").Text);
        }

        [Fact]
        public void ShortReplyShowsTheBanner()
        {
            // D2 two bytes long: nothing is worked out from a D2 of 0.
            Panel panel = new Panel(new MyGUI(), Device("7F FA"));

            Assert.True(panel.ErrorShown);
            Assert.Equal("---", panel.Get<Label>("lbP").Text);
        }

        [Fact]
        public void AnotherPortMovesTheLinkAndShowsTheBanner()
        {
            Link link = Device("7F FA E4");
            Panel panel = new Panel(new MyGUI(), link, p =>
            {
                p.Get<NumericUpDown>("numPort").Value = 1;
                p.Read();
            });

            Assert.Equal(1, link.GetPort());
            Assert.True(panel.ErrorShown);
            Assert.Equal("---", panel.Get<Label>("lbP").Text);
        }
    }
}
