/*
 * Uses xUnit to check what changerdata decodes from B8 and B6 packets: status, battery type,
 * current, voltages, capacity, external and inner values, the cell voltages with their count,
 * lowest, highest, average and spread. It also covers wrong lengths, an unknown modul and a null
 * packet. Most packets come from make, so only the bytes a test sets differ from 0x80, and every
 * expected value can be traced from those bytes.
 */
using Xunit;

namespace chargemanager
{
    public class changerdatatests
    {
        /// <summary>
        /// A B8 packet is 61 bytes, a B6 packet 112; every byte starts at 0x80, the zero of each
        /// value, and pairs gives index and value of the bytes to set.
        /// </summary>
        private static byte[] make(string modul, params int[] pairs)
        {
            // Any modul but B6 gets the B8 length, including an unknown one such as B7.
            byte[] packet = new byte[modul == "B6" ? 112 : 61];
            for (int i = 0; i < packet.Length; i++)
            {
                packet[i] = 0x80;
            }
            // pairs is read two at a time, index then value, so it needs an even length; the cast
            // keeps only the low byte, so 0x17F would store 0x7F.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                packet[pairs[i]] = (byte)pairs[i + 1];
            }
            return packet;
        }

        [Fact]
        public void b8decodesapacketwitheightcells()
        {
            // The expected values follow from each byte less 0x80: current 0x82, 0x99 gives 2 and
            // 25, so 2.25; voltage 0xA0, 0xA4 gives 32.36; input 0x8C, 0x80 gives 12.00; capacity
            // 0x83, 0x8F gives 3 * 100 + 15 = 315.
            byte[] packet = make("B8", 24, 0x81, 8, 0x81, 23, 0x81, 22, 0x88, 33, 0x82, 34, 0x99,
                35, 0xA0, 36, 0xA4, 41, 0x8C, 42, 0x80, 43, 0x83, 44, 0x8F, 37, 0x85, 38, 0x99);
            // Cell i gets bytes 0x84 and 0x81 + i, so the cells run from 4.01 to 4.08.
            for (int i = 0; i < 8; i++)
            {
                packet[45 + i * 2] = 0x84;
                packet[46 + i * 2] = (byte)(0x81 + i);
            }
            changerdata data = new changerdata(packet, "B8");
            Assert.True(data.isright);
            Assert.True(data.isupdate);
            Assert.Equal("CHARGE", data.status);
            Assert.Equal("LiPo/Fe/Io", data.batttype);
            Assert.Equal(2.25, data.current, 6);
            Assert.Equal(32.36, data.voltage, 6);
            Assert.Equal(12, data.involtage, 6);
            Assert.Equal(315, data.capacity);
            Assert.Equal(25, data.external);
            Assert.Equal(5, data.inner);
            for (int i = 0; i < 8; i++)
            {
                Assert.Equal(4 + (i + 1) / 100d, data.vvoltage[i], 6);
            }
            Assert.Equal(8, data.buttcount);
            Assert.Equal(4.01, data.lowvoltage, 6);
            Assert.Equal(4.08, data.hightvoltage, 6);
            // For this evenly spaced run the mean is (4.01 + 4.08) / 2 = 4.045, and the spread is
            // 4.08 - 4.01 = 0.07.
            Assert.Equal(4.045, data.vvoltagej, 6);
            Assert.Equal(0.07, data.cyvoltage, 6);
            Assert.NotEqual("", data.times);
        }

        [Fact]
        public void b6decodesapacketwithsixcells()
        {
            // Bytes 31 and 32 would be a seventh cell, which B6 does not read.
            byte[] packet = make("B6", 1, 0x81, 2, 0x86, 11, 0x81, 12, 0x85, 15, 0x98, 16, 0x9B,
                4, 0x8C, 5, 0x8A, 7, 0x81, 8, 0x82, 37, 0x83, 38, 0x90,
                19, 0x83, 20, 0xD2, 21, 0x84, 22, 0x80, 23, 0x84, 24, 0x8A,
                25, 0x83, 26, 0xDC, 27, 0x84, 28, 0x85, 29, 0x83, 30, 0xE1, 31, 0x84, 32, 0x80);
            changerdata data = new changerdata(packet, "B6");
            Assert.True(data.isright);
            Assert.True(data.isupdate);
            Assert.Equal("DISCHARGE", data.status);
            Assert.Equal("Pb", data.batttype);
            // B6 keeps its values at other indexes: current from bytes 11 and 12 is 1.05, voltage
            // from 15 and 16 is 24 and 27, so 24.27, input from 4 and 5 is 12.10, and capacity
            // from 7 and 8 is 102.
            Assert.Equal(1.05, data.current, 6);
            Assert.Equal(24.27, data.voltage, 6);
            Assert.Equal(12.1, data.involtage, 6);
            Assert.Equal(102, data.capacity);
            Assert.Equal(0, data.external);
            Assert.Equal(3, data.inner);
            // The six cells come from bytes 19 to 30, as 0x83, 0xD2 gives 3 and 82, so 3.82; the
            // seventh entry must be 0, so vvoltage holds at least seven values for B6.
            double[] cells = { 3.82, 4, 4.1, 3.92, 4.05, 3.97, 0 };
            for (int i = 0; i < cells.Length; i++)
            {
                Assert.Equal(cells[i], data.vvoltage[i], 6);
            }
            Assert.Equal(6, data.buttcount);
            Assert.Equal(3.82, data.lowvoltage, 6);
            Assert.Equal(4.1, data.hightvoltage, 6);
            // The six cells sum to 23.86, and the spread is 4.1 - 3.82 = 0.28.
            Assert.Equal(23.86 / 6, data.vvoltagej, 6);
            Assert.Equal(0.28, data.cyvoltage, 6);
        }

        [Theory]
        [InlineData("CONNECT", "B8", 24, 0x80, 8, 0x81)]
        [InlineData("CHARGE", "B8", 24, 0x81, 8, 0x81)]
        [InlineData("DISCHARGE", "B8", 24, 0x81, 8, 0x82)]
        [InlineData("DISCHARGE", "B6", 1, 0x81)]
        [InlineData("CONNECT", "B6", 1, 0x80)]
        [InlineData("CHARGE", "B6", 1, 0x82)]
        public void statuscomesfromthestatusbytes(string status, string modul, params int[] pairs)
        {
            // For B8 the expected status needs byte 24 at 0x81 before byte 8 tells CHARGE (0x81)
            // from DISCHARGE (0x82); B6 uses byte 1 alone, with 0x81 and 0x82 in the opposite
            // order.
            Assert.Equal(status, new changerdata(make(modul, pairs), modul).status);
        }

        [Theory]
        [InlineData("LiPo/Fe/Io", "B8", 23, 0x81)]
        [InlineData("NIMH", "B8", 23, 0x82)]
        [InlineData("NICD", "B8", 23, 0x83)]
        [InlineData("Pb", "B8", 23, 0x84)]
        [InlineData("unknow", "B8", 23, 0x85)]
        [InlineData("LiPo/Fe/Io", "B6", 2, 0x80)]
        [InlineData("NIMH", "B6", 2, 0x84)]
        [InlineData("NICD", "B6", 2, 0x85)]
        [InlineData("Pb", "B6", 2, 0x86)]
        [InlineData("unknow", "B6", 2, 0x81)]
        public void batttypecomesfromthetypebyte(string batttype, string modul, int index, int value)
        {
            // The same names map to different codes per modul: 0x81 is LiPo/Fe/Io on B8 but unknow
            // on B6, and 0x85 is unknow on B8 but NICD on B6.
            Assert.Equal(batttype, new changerdata(make(modul, index, value), modul).batttype);
        }

        [Theory]
        [InlineData("B8", 24, 45)]
        [InlineData("B6", 1, 19)]
        public void connectleavesthecellsunread(string modul, int statusindex, int firstcell)
        {
            // The cell count byte of B8 (22) says 3 cells, yet the count stays 0.
            changerdata data = new changerdata(make(modul, statusindex, 0x80, 22, 0x83,
                firstcell, 0x84, firstcell + 2, 0x84), modul);
            // With status 0x80 the cells at firstcell would read 4.00 each, yet they and the
            // extremes are expected to stay 0.
            Assert.Equal("CONNECT", data.status);
            Assert.Equal(0, data.buttcount);
            Assert.Equal(0, data.vvoltage[0]);
            Assert.Equal(0, data.vvoltage[1]);
            Assert.Equal(0, data.lowvoltage);
            Assert.Equal(0, data.hightvoltage);
        }

        [Theory]
        [InlineData("B8", 24, 45)]
        [InlineData("B6", 1, 19)]
        public void emptyandnegativecellsstayoutoflowesthighestandcount(string modul, int statusindex, int firstcell)
        {
            // Cells: 0, 3.60, 4.00, -1.00; the negative cell is still added to the sum.
            changerdata data = new changerdata(make(modul, statusindex, 0x81,
                firstcell + 2, 0x83, firstcell + 3, 0xBC, firstcell + 4, 0x84,
                firstcell + 6, 0x7F), modul);
            // Only 3.60 and 4.00 are counted, so the average is (3.60 + 4.00 - 1.00) / 2 = 3.3 and
            // the spread 4.00 - 3.60 = 0.4.
            Assert.Equal(2, data.buttcount);
            Assert.Equal(3.6, data.lowvoltage, 6);
            Assert.Equal(4, data.hightvoltage, 6);
            Assert.Equal(3.3, data.vvoltagej, 6);
            Assert.Equal(0.4, data.cyvoltage, 6);
        }

        [Fact]
        public void nocellsleaveaverageandspreadat0()
        {
            changerdata data = new changerdata(make("B8", 24, 0x81), "B8");
            Assert.Equal(0, data.buttcount);
            // The average is expected to be 0 even though the cell count it divides by is 0.
            Assert.Equal(0, data.vvoltagej);
            Assert.Equal(0, data.cyvoltage);
        }

        [Fact]
        public void packetlengths()
        {
            // B6 decodes nothing from a packet of another length, B8 nothing from a short one.
            changerdata data = new changerdata(new byte[111], "B6");
            // new byte[111] holds zeros, not 0x80, yet with the wrong length no field is filled,
            // so the strings stay empty and capacity stays 0.
            Assert.False(data.isright);
            Assert.Equal("", data.status);
            Assert.Equal("", data.batttype);
            Assert.Equal(0, data.capacity);
            data = new changerdata(new byte[60], "B8");
            Assert.False(data.isright);
            Assert.Equal("", data.status);
        }

        [Fact]
        public void unknownmodulisnotupdated()
        {
            // make gives a 61-byte packet that would suit B8, so only the modul B7 keeps it from
            // being decoded and marked as updated.
            changerdata data = new changerdata(make("B8", 24, 0x81), "B7");
            Assert.False(data.isupdate);
            Assert.Equal("", data.status);
            Assert.Equal(0, data.voltage);
        }

        [Fact]
        public void nullpacketsetsonlythetime()
        {
            // A null packet is still expected to be right and updated and to get a time, while no
            // field is decoded.
            changerdata data = new changerdata(null, "B8");
            Assert.NotEqual("", data.times);
            Assert.True(data.isupdate);
            Assert.True(data.isright);
            Assert.Equal("", data.status);
            Assert.Equal(0, data.voltage);
        }
    }
}
