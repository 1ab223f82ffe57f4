/*
 * Each test makes a fresh temporary directory and starts a peer process that exposes a
 * pseudo-terminal link there. It then points the real window's port box at that link and clicks
 * its buttons. The peer is either Radio.exe serving a memory file, or socat joining two
 * pseudo-terminals whose far end a test thread drives. Assertions check the result label, the text
 * boxes and, after a write, the memory file itself. Dispose stops any peer still running and
 * removes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DOTLCD_DEBUG.Tests
{
    /// <summary>
    /// Drives the real window against the stand-in radio of stubs/Radio, started on a memory file
    /// written here. Needs a display and stubs/ptymodem.so in LD_PRELOAD, as the README's test
    /// command gives.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so separate runs do not share links or memory files.
        /// </summary>
        private string dir = Path.Combine(Path.GetTempPath(), "dotlcd-" + Guid.NewGuid().ToString("N"));
        private string memoryFile;
        private Process peer;

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
            memoryFile = Path.Combine(dir, "memory.bin");
        }

        public void Dispose()
        {
            // peer is null when the answering thread has already stopped it.
            if (peer != null)
            {
                peer.Kill();
                peer.WaitForExit();
            }
            // The recursive delete removes the links and the memory file with the directory.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Starts a program that makes a pseudo-terminal linked at dir/link, and waits for the link.
        /// </summary>
        private string StartPeer(string fileName, string arguments, string link)
        {
            peer = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            string path = Path.Combine(dir, link);
            // Polls at most 100 times at 100 ms, about ten seconds; the path is returned even if
            // the link never appeared, and a session on it then fails.
            for (int i = 0; (i < 100) && (File.Exists(path) == false); i++)
            {
                Thread.Sleep(100);
            }
            return path;
        }

        private string StartRadio(byte[] memory)
        {
            File.WriteAllBytes(memoryFile, memory);
            string radio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Radio.exe");
            return StartPeer("mono", "\"" + radio + "\" \"" + Path.Combine(dir, "radio") + "\" \"" + memoryFile + "\"", "radio");
        }

        private static byte[] Erased()
        {
            // Every byte starts as 0xFF, so bytes a test leaves unset read as 0xFF.
            byte[] memory = new byte[0x2000];
            for (int i = 0; i < memory.Length; i++)
            {
                memory[i] = 0xFF;
            }
            return memory;
        }

        private static Form1 OpenWindow(string port)
        {
            Form1 form = new Form1();
            form.Show();
            // With null the box keeps the port the constructor loaded from settings.
            if (port != null)
            {
                Find(form, "comboBoxPort").Text = port;
            }
            return form;
        }

        private static Control Find(Form form, string name)
        {
            // Searches nested controls too; an unknown name throws on the empty result.
            return form.Controls.Find(name, true)[0];
        }

        private static void Click(Form form, string button)
        {
            ((Button)Find(form, button)).PerformClick();
        }

        [Fact]
        public void ReadShowsBothLinesOfTheMemoryFile()
        {
            byte[] memory = Erased();
            // Line one spans seven bytes from 0x1EE0 and line two seven from 0x1EE7; the five
            // bytes after HI stay 0xFF, and the test expects only HI back.
            memory[0x1EE0] = (byte)'H';
            memory[0x1EE1] = (byte)'I';
            Encoding.ASCII.GetBytes("RADIO01").CopyTo(memory, 0x1EE7);
            using (Form1 form = OpenWindow(StartRadio(memory)))
            {
                Click(form, "buttonRead");

                Assert.Equal("Success", Find(form, "labelResult").Text);
                Assert.Equal("HI", Find(form, "textBoxLine1").Text);
                Assert.Equal("RADIO01", Find(form, "textBoxLine2").Text);
            }
        }

        [Fact]
        public void WriteCentresTheLinesAndKeepsTheTwoBytesAfterThem()
        {
            byte[] memory = Erased();
            // Each byte holds the low byte of its own address, so 0x1EEE holds 0xEE and any moved
            // or overwritten byte shows.
            for (int i = 0x1EE0; i < 0x1F00; i++)
            {
                memory[i] = (byte)i;
            }
            using (Form1 form = OpenWindow(StartRadio(memory)))
            {
                Find(form, "textBoxLine1").Text = "ABC";
                Find(form, "textBoxLine2").Text = "";
                Click(form, "buttonWrite");

                Assert.Equal("Success", Find(form, "labelResult").Text);
            }
            byte[] written = File.ReadAllBytes(memoryFile);
            // Three letters in seven places leave four spaces, two on each side; the empty line
            // becomes seven spaces.
            Assert.Equal("  ABC  " + "       ", Encoding.ASCII.GetString(written, 0x1EE0, 14));
            Assert.Equal(new byte[] { 0xEE, 0xEF }, new byte[] { written[0x1EEE], written[0x1EEF] });
            // The sixteen bytes from 0x1EF0 must come back as 0xFF, whatever they held before.
            for (int i = 0x1EF0; i < 0x1F00; i++)
            {
                Assert.Equal(0xFF, written[i]);
            }
        }

        /// <summary>
        /// The far end of a socat pair answers the handshake, then each read at 0x1EC0 with the
        /// address echo of 0x1ED0. The session must drop each reply, ask again on the timer and give
        /// up after five retries. Asked nothing for three seconds, or asked a seventh time, the far
        /// end stops socat, which ends a session still running.
        /// </summary>
        [Theory]
        [InlineData("buttonRead")]
        [InlineData("buttonWrite")]
        public void ReplyEchoingAnotherAddressIsAskedForFiveTimesMore(string button)
        {
            byte[] ack = new byte[1] { 0x06 };
            byte[] ident = new byte[8] { 0xAA, 0x30, 0x79, 0x04, 0x00, 0x05, 0x20, 0xDD };
            byte[] wrong = Erased();
            // Only these four bytes differ from the 0xFF image; each reply sends them plus the
            // next 64 bytes, 68 in all.
            new byte[4] { (byte)'S', 0x1E, 0xD0, 0x40 }.CopyTo(wrong, 0);
            string far = StartPeer("socat", "PTY,link=" + Path.Combine(dir, "near") + ",raw,echo=0 PTY,link=" + Path.Combine(dir, "far") + ",raw,echo=0", "far");
            SerialPort farEnd = new SerialPort(far);
            // Three seconds without a request ends the answering loop through TimeoutException.
            farEnd.ReadTimeout = 3000;
            farEnd.Open();
            int asked = 0;
            Thread answer = new Thread(() =>
            {
                byte[] request = new byte[7];
                Action<int> receive = (count) =>
                {
                    // Read may return fewer bytes than asked, so this loops until count bytes have
                    // arrived.
                    for (int n = 0; n < count; n += farEnd.Read(request, n, count - n))
                    {
                    }
                };
                try
                {
                    receive(7);
                    farEnd.Write(ack, 0, 1);
                    receive(1);
                    farEnd.Write(ident, 0, 8);
                    receive(1);
                    farEnd.Write(ack, 0, 1);
                    // asked counts replies sent: the first request plus five retries make six,
                    // then the next receive times out and asked stays 6; a seventh request ends
                    // the loop at 7.
                    for (; asked < 7; asked++)
                    {
                        receive(4);
                        farEnd.Write(wrong, 0, 68);
                    }
                }
                catch (TimeoutException)
                {
                }
                farEnd.Close();
                peer.Kill();
                peer.WaitForExit();
                // Cleared so Dispose does not kill the process again.
                peer = null;
            });
            answer.Start();
            using (Form1 form = OpenWindow(Path.Combine(dir, "near")))
            {
                Click(form, button);
                // Waits until the thread has stopped socat, which ends the session, before
                // checking the label.
                answer.Join();

                Assert.Equal("Failure", Find(form, "labelResult").Text);
                Assert.Equal(6, asked);
            }
        }

        [Fact]
        public void SessionWithNoAnswerOrNoPortEndsInFailure()
        {
            // Only the first pseudo-terminal gets a link and nothing drives the second, so no
            // reply ever comes.
            string silent = StartPeer("socat", "PTY,link=" + Path.Combine(dir, "silent") + ",raw,echo=0 PTY,raw,echo=0", "silent");
            using (Form1 form = OpenWindow(silent))
            {
                Click(form, "buttonRead");
                Assert.Equal("Failure", Find(form, "labelResult").Text);

                // Cleared so the next assertion proves the write set Failure itself.
                Find(form, "labelResult").Text = "";
                // No file exists at this path, so opening throws inside RunSession's try.
                Find(form, "comboBoxPort").Text = Path.Combine(dir, "missing");
                Click(form, "buttonWrite");
                Assert.Equal("Failure", Find(form, "labelResult").Text);
            }
        }

        [Fact]
        public void NewWindowStartsWithThePortOfTheLastRead()
        {
            string port = Path.Combine(dir, "last");
            using (Form1 form = OpenWindow(port))
            {
                // No peer exists at this path, so the read fails, but the port was already saved.
                Click(form, "buttonRead");
            }
            // Reload rereads the stored settings, so the next window shows the saved value, not
            // just the in-memory one.
            Properties.Settings.Default.Reload();

            using (Form1 form = OpenWindow(null))
            {
                Assert.Equal(port, Find(form, "comboBoxPort").Text);
            }
        }
    }
}
