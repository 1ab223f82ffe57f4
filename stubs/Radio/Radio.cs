// Stand-in radio, not the real device: a plain replacement that lets DOTLCD_DEBUG run on a machine
// with no radio and no serial cable. It makes a pseudo-terminal, links its terminal at the path
// given first on the command line, and speaks the protocol of src/WriFreq.cs against an 8 KiB
// memory image kept in the file given second.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DOTLCD_DEBUG.Stubs
{
    static class Radio
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;

        [DllImport("libc")]
        private static extern int posix_openpt(int flags);
        [DllImport("libc")]
        private static extern int grantpt(int fd);
        [DllImport("libc")]
        private static extern int unlockpt(int fd);
        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);
        [DllImport("libc")]
        private static extern int open(string path, int flags);
        [DllImport("libc")]
        private static extern int symlink(string target, string link);
        [DllImport("libc")]
        private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")]
        private static extern IntPtr write(int fd, byte[] buf, IntPtr count);

        private static byte[] opener = new byte[7] { 0x50, 0xBB, 0xFF, 0x20, 0x14, 0x04, 0x25 };
        private static byte[] ident = new byte[8] { 0xAA, 0x30, 0x79, 0x04, 0x00, 0x05, 0x20, 0xDD };
        private static byte[] ack = new byte[1] { 0x06 };
        private static int master;

        private static byte[] Receive(int count)
        {
            byte[] data = new byte[count];
            byte[] one = new byte[1];
            for (int i = 0; i < count; i++)
            {
                if ((long)read(master, one, (IntPtr)1) != 1)
                {
                    throw new IOException("The pseudo-terminal was closed.");
                }
                data[i] = one[0];
            }
            return data;
        }

        private static void Send(byte[] data)
        {
            write(master, data, (IntPtr)data.Length);
        }

        static void Main(string[] args)
        {
            string link = args[0];
            string file = args[1];
            byte[] memory;
            if (File.Exists(file))
            {
                memory = File.ReadAllBytes(file);
            }
            else
            {
                memory = new byte[0x2000];
                for (int i = 0; i < memory.Length; i++)
                {
                    memory[i] = 0xFF;
                }
                File.WriteAllBytes(file, memory);
            }

            master = posix_openpt(O_RDWR | O_NOCTTY);
            grantpt(master);
            unlockpt(master);
            string terminal = Marshal.PtrToStringAnsi(ptsname(master));
            // Held open so that the program can open and close the port session after session.
            open(terminal, O_RDWR | O_NOCTTY);
            File.Delete(link);
            symlink(terminal, link);
            Console.WriteLine("Radio on " + link + " (" + terminal + "), memory in " + file);

            int matched = 0;
            bool inSession = false;
            while (true)
            {
                byte b = Receive(1)[0];
                if (inSession == false)
                {
                    // Only the opener starts a session; any other byte is ignored.
                    matched = (b == opener[matched]) ? matched + 1 : ((b == opener[0]) ? 1 : 0);
                    if (matched == opener.Length)
                    {
                        matched = 0;
                        inSession = true;
                        Send(ack);
                    }
                    continue;
                }

                switch (b)
                {
                    case 0x02:
                        Send(ident);
                        break;

                    case 0x06:
                        Send(ack);
                        break;

                    case (byte)'S':
                        {
                            // The reply repeats the header, then N bytes from address H·256+L.
                            byte[] header = Receive(3);
                            byte[] reply = new byte[4 + header[2]];
                            reply[0] = b;
                            Array.Copy(header, 0, reply, 1, 3);
                            Array.Copy(memory, header[0] * 256 + header[1], reply, 4, header[2]);
                            Send(reply);
                        }
                        break;

                    case (byte)'X':
                        {
                            byte[] header = Receive(3);
                            byte[] data = Receive(header[2]);
                            Array.Copy(data, 0, memory, header[0] * 256 + header[1], data.Length);
                            File.WriteAllBytes(file, memory);
                            Send(ack);
                        }
                        break;

                    case (byte)'E':
                        inSession = false;
                        break;
                }
            }
        }
    }
}
