/*
 * Decodes one status packet from a charger into readable fields, choosing the byte layout by the
 * module string "B8" or "B6". All the work happens in the constructor: it stamps the local time,
 * checks the packet length, then reads status, battery type, current, voltages, capacity and
 * per-cell voltages. Most readings are two bytes, each offset by 0x80, giving a whole part and
 * hundredths. isright tells whether the length check passed, and isupdate is false only for an
 * unrecognised module; a null packet returns right after the timestamp with both still true.
 */
using System;

namespace chargemanager
{
    public class changerdata
    {
        /// <summary>
        /// Starts true, so a null packet or an unknown module leaves isright true; only the length
        /// checks in the constructor set it false.
        /// </summary>
        private bool _isright = true;
        public bool isright
        {
            get
            { return this._isright; }
            set
            {
                this._isright = value;
            }
        }
        public double voltage;
        public double current;
        public double capacity;
        public double external;
        public double buttcount;
        public double involtage;
        public double power;
        public double inner;
        public bool isupdate = true;
        public string batttype = "";
        public string status = "";
        public string times = "";
        /// <summary>
        /// Cell summary values: vvoltagej is the sum of the read cell voltages divided by the
        /// number above zero, lowvoltage and hightvoltage are the lowest and highest positive
        /// cells, and cyvoltage is their spread.
        /// </summary>
        public double vvoltagej;
        /// <summary>
        /// Holds up to 12 cells; B8 fills indices 0 to 7 and B6 fills 0 to 5, and the rest stay 0.
        /// </summary>
        public double[] vvoltage = new double[12];
        public double lowvoltage;
        public double hightvoltage;
        public double cyvoltage;
        public changerdata(byte[] packet,string modul)
        {
            // Set before any check, so even a null or rejected packet carries the time of
            // decoding, in the current culture's long time format.
            this.times = System.DateTime.Now.ToLongTimeString();
            if (packet == null)
            {
                return;
            }
            if (modul == "B8")
            {
                int index = 0;
                
                // A packet shorter than the 61 bytes that the last cell ends in sets isright to false
                // and leaves the remaining fields at their defaults.
                _isright = packet.Length >= 61;
                if (_isright == false)
                {
                    return;
                }
                index = packet[8];
                // Byte 24 equal to 0x80 means CONNECT and takes precedence over byte 8; otherwise
                // byte 8 of 0x81 gives CHARGE and any other value gives DISCHARGE.
                if (packet[24] == 0x80)
                {
                    this.status = "CONNECT";
                }
                else if (index == 0x81)
                {
                    this.status = "CHARGE";
                }
                else
                { this.status = "DISCHARGE"; }

                index = packet[23];
                if (index == 0x81)
                {
                    this.batttype = "LiPo/Fe/Io";
                }
                else if (index == 0x84)
                {
                    this.batttype = "Pb";
                }
                else if (index == 0x82)
                {
                    this.batttype = "NIMH";
                }
                else if (index == 0x83)
                {
                    this.batttype = "NICD";
                }
                else
                {
                    this.batttype = "unknow";
                }

                index = packet[22];
                this.buttcount = index - 0x80;
                index = packet[8];
               

                this.isupdate = true;
                // Each pair is whole units then hundredths, both offset by 0x80: bytes 0x8C and
                // 0x99 give 12 + 25/100 = 12.25.
                this.current = (packet[33] - 0x80) + ((packet[34] - 0x80) / 100d);
                this.voltage = (packet[35] - 0x80) + ((packet[36] - 0x80) / 100d);
                this.involtage = (packet[41] - 0x80) + ((packet[42] - 0x80) / 100d);
                // Capacity treats the first byte as hundreds: bytes 0x82 and 0x8A give 2*100 + 10
                // = 210.
                this.capacity = (packet[43] - 0x80) * 100 + (packet[44] - 0x80);
                this.external = (packet[38] - 0x80);
                this.inner = (packet[37] - 0x80);
                double sumvoltage = 0;
                lowvoltage = 0; hightvoltage = 0;
                int i;
                buttcount = 0;
                // Cells are read only outside the CONNECT state; otherwise buttcount stays 0 and
                // the cell statistics keep their defaults.
                if (packet[24] != 0x80)
                {
                    for (i = 0; i < 8; i++)
                    {
                        vvoltage[i] = (packet[45 + i * 2] - 0x80) + ((packet[46 + i * 2] - 0x80) / 100d);
                        if (vvoltage[i] > 0)
                        {
                            buttcount += 1;
                        }
                        // A lowvoltage of 0 means nothing has been taken yet, so the current cell
                        // seeds it, and the next test then keeps only smaller positive cells.
                        // Cells 3.80 and 3.75 followed by six zeros give low 3.75, high 3.80,
                        // spread 0.05 and average 7.55/2 = 3.775.
                        if (lowvoltage == 0)
                        {
                            lowvoltage = vvoltage[i];
                        }
                        if (lowvoltage > vvoltage[i] && vvoltage[i] > 0)
                        {
                            lowvoltage = vvoltage[i];

                        }
                        if (hightvoltage < vvoltage[i] && vvoltage[i] > 0)
                        {
                            hightvoltage = vvoltage[i];
                        }
                        sumvoltage += vvoltage[i];
                    }
                    // Guards the division when no cell reads above zero.
                    if (buttcount == 0)
                    {
                        vvoltagej = 0;

                    }
                    else
                    {
                        vvoltagej = sumvoltage / buttcount;
                    }
                    cyvoltage = hightvoltage - lowvoltage;
                }
            }
            else if (modul == "B6")
            {
                int index = 0;
                // The B6 layout accepts only a packet of exactly 112 bytes, unlike the minimum
                // length that B8 uses.
                if (packet.Length == 112)
                {
                    _isright = true;
                }
                else
                {
                    _isright = false;
                }
                if (_isright == false)
                {
                    return;
                }
                // Byte 1 carries the state here: 0x80 is CONNECT, 0x81 is DISCHARGE and anything
                // else is CHARGE; the same byte later decides whether the cells are read.
                index = packet[1];
                if (index == 0x81)
                {
                    this.status = "DISCHARGE";
                }
                else if (index == 0x80)
                {
                    this.status = "CONNECT";
                }
                else
                {
                    this.status = "CHARGE";
                }

                // These battery type codes differ from the B8 table; for example, 0x80 here means
                // LiPo/Fe/Io.
                index = packet[2];
                if (index == 0x80)
                {
                    this.batttype = "LiPo/Fe/Io";
                }
                else if (index == 0x86)
                {
                    this.batttype = "Pb";
                }
                else if (index == 0x84)
                {
                    this.batttype = "NIMH";
                }
                else if (index == 0x85)
                {
                    this.batttype = "NICD";
                }
                else
                {
                    this.batttype = "unknow";
                }

                index = packet[1];
                this.buttcount = index - 0x80;

                this.isupdate = true;
                // The decoding is the same whole-plus-hundredths scheme as B8, but at different
                // byte offsets.
                this.current = (packet[11] - 0x80) + ((packet[12] - 0x80) / 100d);
                this.voltage = (packet[15] - 0x80) + ((packet[16] - 0x80) / 100d);
                this.involtage = (packet[4] - 0x80) + ((packet[5] - 0x80) / 100d);
                this.capacity = (packet[7] - 0x80) * 100 + (packet[8] - 0x80);
                // B6 decoding sets external to 0 instead of reading it from the packet.
                this.external = 0;
                this.inner = (packet[37] - 0x80);
                double sumvoltage = 0;
                lowvoltage = 0; hightvoltage = 0;
                int i;
                buttcount = 0;
                if (packet[1] != 0x80)
                {
                    // Six cells are read in pairs from bytes 19 to 30, using the same low, high
                    // and average tracking as the B8 loop.
                    for (i = 0; i < 6; i++)
                    {
                        vvoltage[i] = (packet[19 + i * 2] - 0x80) + ((packet[20 + i * 2] - 0x80) / 100d);
                        if (vvoltage[i] > 0)
                        {
                            buttcount += 1;
                        }
                        if (lowvoltage == 0)
                        {
                            lowvoltage = vvoltage[i];
                        }
                        if (lowvoltage > vvoltage[i] && vvoltage[i] > 0)
                        {
                            lowvoltage = vvoltage[i];

                        }
                        if (hightvoltage < vvoltage[i] && vvoltage[i] > 0)
                        {
                            hightvoltage = vvoltage[i];
                        }
                        sumvoltage += vvoltage[i];
                    }
                    if (buttcount == 0)
                    {
                        vvoltagej = 0;

                    }
                    else
                    {
                        vvoltagej = sumvoltage / buttcount;
                    }
                    cyvoltage = hightvoltage - lowvoltage;
                }
            }
            else
            {

                // An unrecognised module only clears isupdate; isright stays true and every
                // reading keeps its default.
                this.isupdate = false;

            }
        }
    }
}
