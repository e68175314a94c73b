/*
 * Reads a modul name and hex bytes from the command line, builds a packet from the bytes, decodes
 * it with changerdata and prints each decoded field on its own line.
 */
using System;

namespace chargemanager
{
    /// <summary>
    /// Decodes one packet typed on the command line: the modul, then one hex byte an argument.
    /// </summary>
    public class program
    {
        public static void Main(string[] args)
        {
            // args[0] is the modul, so the packet has one byte fewer than the arguments, and at
            // least the modul argument must be given.
            byte[] packet = new byte[args.Length - 1];
            for (int i = 0; i < packet.Length; i++)
            {
                // Each argument is parsed as base 16, so "8C" gives 140; a value above FF throws
                // OverflowException and a non-hex one FormatException.
                packet[i] = Convert.ToByte(args[i + 1], 16);
            }
            changerdata data = new changerdata(packet, args[0]);
            Console.WriteLine("isright: " + data.isright);
            Console.WriteLine("isupdate: " + data.isupdate);
            Console.WriteLine("status: " + data.status);
            Console.WriteLine("batttype: " + data.batttype);
            Console.WriteLine("buttcount: " + data.buttcount);
            Console.WriteLine("current: " + data.current);
            Console.WriteLine("voltage: " + data.voltage);
            Console.WriteLine("involtage: " + data.involtage);
            Console.WriteLine("capacity: " + data.capacity);
            Console.WriteLine("external: " + data.external);
            Console.WriteLine("inner: " + data.inner);
            // vvoltage is an array, so its entries are joined with spaces; concatenated directly
            // it would print only the array type name.
            Console.WriteLine("vvoltage: " + string.Join(" ", data.vvoltage));
            Console.WriteLine("lowvoltage: " + data.lowvoltage);
            Console.WriteLine("hightvoltage: " + data.hightvoltage);
            Console.WriteLine("vvoltagej: " + data.vvoltagej);
            Console.WriteLine("cyvoltage: " + data.cyvoltage);
            Console.WriteLine("times: " + data.times);
        }
    }
}
