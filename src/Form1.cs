/*
 * Reads and writes two power-on text lines over a serial port. Both buttons go through RunSession,
 * which saves and opens the chosen port and passes it, with the shared ApplicationData and the
 * operation, to WriFreq for one session. It then shows Success or Failure. Read copies the data
 * into the boxes afterwards, while Write fills the data from the boxes first.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace DOTLCD_DEBUG
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Shared by both buttons: a read fills it and a write loads it before each session.
        /// </summary>
        private ApplicationData theRadioData = new ApplicationData();

        public Form1()
        {
            InitializeComponent();
            comboBoxPort.Items.AddRange(SerialPort.GetPortNames());
            comboBoxPort.Text = Properties.Settings.Default.port;
        }

        /// <summary>
        /// Stores the port in the box, opens it and runs one session on this thread. A port that
        /// cannot be opened ends as a failed session.
        /// </summary>
        private bool RunSession(OPERATION_TYPE op)
        {
            // Saved before opening, so even a port that fails to open becomes the default in the
            // next window.
            Properties.Settings.Default.port = comboBoxPort.Text;
            Properties.Settings.Default.Save();
            bool result;
            using (MySerialPort sP = new MySerialPort())
            {
                try
                {
                    sP.PortName = comboBoxPort.Text;
                    sP.Open();
                    result = new WriFreq(sP, theRadioData, op).DoIt();
                }
                catch
                {
                    // Any exception, from opening or from the session, counts as failure, and the
                    // using block still disposes the port.
                    result = false;
                }
            }
            labelResult.Text = (result == true) ? "Success" : "Failure";
            return result;
        }

        private void buttonRead_Click(object sender, EventArgs e)
        {
            // The boxes change only on success, so a failed read leaves their previous text.
            if (RunSession(OPERATION_TYPE.READ) == true)
            {
                textBoxLine1.Text = theRadioData.pwrOnMsgLine1;
                textBoxLine2.Text = theRadioData.pwrOnMsgLine2;
            }
        }

        private void buttonWrite_Click(object sender, EventArgs e)
        {
            // Copied before the session so the WRITE session sees what the boxes hold now.
            theRadioData.pwrOnMsgLine1 = textBoxLine1.Text;
            theRadioData.pwrOnMsgLine2 = textBoxLine2.Text;
            RunSession(OPERATION_TYPE.WRITE);
        }
    }
}
