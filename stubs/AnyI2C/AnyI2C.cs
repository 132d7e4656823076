// Stand-in for the AnyI2C host program and its I2C adapter with one device on it, which can't be
// had here. It holds the host's two interfaces that the plug-ins use, and a small host that loads
// a plug-in as the host does and hands it a link to a device that answers from a replies file:
//   AnyI2C.exe <plug-in dll> <replies file> <7-bit address>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AnyI2C
{
    // What the host calls on a plug-in.
    public interface GuiInterface
    {
        void Show(CommInterface com);
    }

    // The host's I2C link.
    public interface CommInterface
    {
        void LogText(string text);
        byte GetDefaultAddress();
        byte GetPort();
        void SetPort(byte port);
        // data[0] is the 8-bit write address and the rest are written; then count bytes are read.
        byte[] Send(byte[] data, int count);
    }

    // A link on port 0 to one device at a 7-bit address. Each read takes the next reply: one reply
    // a line, bytes in hex separated by spaces. Another port or address, or a read with no reply
    // left, throws.
    public class Link : CommInterface
    {
        private readonly byte Address;
        private readonly Queue<string> Replies;
        private byte Port = 0;

        public Link(byte address, IEnumerable<string> replies)
        {
            Address = address;
            Replies = new Queue<string>(replies.Where(r => r.Trim() != ""));
        }

        public void LogText(string text) { Console.WriteLine(text); }
        public byte GetDefaultAddress() { return Address; }
        public byte GetPort() { return Port; }
        public void SetPort(byte port) { Port = port; }

        public byte[] Send(byte[] data, int count)
        {
            Console.WriteLine("port " + Port + " write: " + Hex(data));
            if (Port != 0 || data[0] >> 1 != Address || (count > 0 && Replies.Count == 0))
                throw new IOException("The device did not respond");
            if (count == 0) return new byte[0];
            byte[] reply = Replies.Dequeue().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => Convert.ToByte(b, 16)).ToArray();
            Console.WriteLine("port " + Port + " read " + count + ": " + Hex(reply));
            return reply;
        }

        private static string Hex(byte[] data) { return BitConverter.ToString(data).Replace('-', ' '); }
    }

    public static class Host
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: AnyI2C.exe <plug-in dll> <replies file> <7-bit address>");
                return 2;
            }
            Type gui = Assembly.LoadFrom(args[0]).GetTypes()
                .FirstOrDefault(t => typeof(GuiInterface).IsAssignableFrom(t) && !t.IsAbstract);
            if (gui == null)
            {
                Console.Error.WriteLine(args[0] + " has no class that implements AnyI2C.GuiInterface");
                return 1;
            }
            ((GuiInterface)Activator.CreateInstance(gui)).Show(new Link(byte.Parse(args[2]), File.ReadAllLines(args[1])));
            return 0;
        }
    }
}
