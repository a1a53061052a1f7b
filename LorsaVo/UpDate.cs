/*
 * Loads an Intel HEX firmware image from firmware.hex beside the executable into a fixed byte
 * image and sends it over a serial port, one 1024-byte block per acknowledgement. When the form
 * loads, parserecord is called repeatedly to fill hex, and the available ports are listed.
 * Clicking update opens the port, attaches comm_DataReceived and sends connect frames. The handler
 * reads reply bytes on the serial-port thread and passes them to RecvDataOperation, which uses
 * step as a state machine: connect frames, then the update command, then data blocks until sendcnt
 * reaches the end of the image. flgConnect is shared between the handler and the click handler and
 * shows whether any non-zero reply has arrived.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace LorsaVo
{
    public partial class UpDate : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shared by the click handlers and the DataReceived handler; its name, baud rate and DTR
        /// are set when a port is chosen in the list.
        /// </summary>
        private SerialPort tempport;

        /// <summary>
        /// Four-byte frames built once in the constructor: Send_Connect is sent for each handshake
        /// step and Send_Update once, to start the block transfer.
        /// </summary>
        private byte[] Send_Connect;
        private byte[] Send_Update;

        /// <summary>
        /// Whole text of firmware.hex; cntcode is the index where parserecord starts the next
        /// record.
        /// </summary>
        private string allcode;
        private int cntcode = 0;

        /// <summary>
        /// segment counts the type-4 records seen so far and selects the 64 KB window data records
        /// land in.
        /// </summary>
        public int segment;
        /// <summary>
        /// step is set to 1 by btn_update_Click and advanced by RecvDataOperation: 1-2 connect
        /// frames, 3 update command, 4 data blocks, 5 done, 0 after an error reply.
        /// </summary>
        public int step;

        /// <summary>
        /// recvcnt is the next write index in Recvbuf, and RecvDataOperation acts only when it is
        /// 1.
        /// </summary>
        public int recvcnt;
        /// <summary>
        /// sendcnt is the image offset of the next block to send and grows by 1024.
        /// </summary>
        public int sendcnt;

        public int g_writeblocks;

        /// <summary>
        /// Sendbuf holds 3 offset bytes, 1024 data bytes and 1 checksum byte, 1028 in all.
        /// </summary>
        public byte[] Sendbuf;
        public byte[] Recvbuf;
        /// <summary>
        /// hex is 251904 = 246 × 1024 bytes, so the transfer ends after exactly 246 blocks, when
        /// sendcnt equals its length.
        /// </summary>
        public byte[] hex;

        /// <summary>
        /// True while no non-zero reply byte has arrived. btn_update_Click sets it before the first
        /// connect frame and keeps resending while it stays true.
        /// </summary>
        public bool flgConnect;

        public UpDate()
        {
            InitializeComponent();

            tempport = new SerialPort();
            hex = new byte[251904];
            Sendbuf = new byte[1028];
            Recvbuf = new byte[16];

            // A frame is a header, a command byte, its length and DataSum of the bytes before.
            Send_Connect = new byte[] { 0x55, 0x01, 0x04, 0x00 };
            // DataSum reads the length from byte 2, so it sums bytes 0-2: 0x55 + 0x01 + 0x04 =
            // 0x5A here, and 0x5B for Send_Update.
            Send_Connect[3] = DataSum(Send_Connect);
            Send_Update = new byte[] { 0x55, 0x02, 0x04, 0x00 };
            Send_Update[3] = DataSum(Send_Update);

            // Read once, at construction; a missing file throws here, before the form loads.
            allcode = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firmware.hex"));
        }

        private void UpDate_Load(object sender, EventArgs e)
        {
            // Bytes not covered by any data record stay zero and are still sent.
            for (int i = 0; i < hex.Length; i++)
            {
                hex[i] = 0;
            }

            g_writeblocks = 0;
            txt_state.Text = "000/246";
            // The first type-4 record moves segment from 0 to 1, the segment that maps to
            // hex[0].
            segment = 0;
            while (parserecord()) ;

            string[] sPortName = SerialPort.GetPortNames();
            Array.Sort(sPortName);
            comb_port.Items.Clear();

            foreach (string sName in sPortName)
            {
                // Each name overwrites PortName, so the port stays set to the last name in sorted
                // order until one is chosen in the list.
                tempport.PortName = sName;
                tempport.BaudRate = 115200;
                comb_port.Items.Add(sName);
            }

            progressBar1.Visible = false;
        }

        /// <summary>
        /// Sums the first length-1 bytes with byte wraparound, skipping the last slot where the
        /// result is stored, then adds 0x48. For Sendbuf this covers the three offset bytes and all
        /// 1024 data bytes.
        /// </summary>
        private byte checksum(Byte[] array, int length)
        {
            byte sum = 0;
            for (int i = 0; i < length - 1; i++)
            {
                sum += array[i];
            }
            sum += 0x48;
            return sum;
        }
        /// <summary>
        /// Converts one hex digit to 0-15: '0'-'9' minus 0x30, 'A'-'F' minus 0x37 (e.g. 'C' 0x43
        /// gives 12), 'a'-'f' minus 0x57. Any other character shows an error box and yields 0, so
        /// parsing goes on with that value.
        /// </summary>
        private int chartoint(char word)
        {
            int value = word;
            if ((value > 0x2F) && (value < 0x3A))
            {
                value -= 0x30;
                return value;
            }
            else if ((value > 0x40) && (value < 0x47))
            {
                value -= 0x37;
                return value;
            }
            else if ((value > 0x60) && (value < 0x67))
            {
                value -= 0x57;
                return value;
            }
            else
            {
                MessageBox.Show("发现无效字符", "错误！");
                return 0;
            }
        }
        /// <summary>
        /// Decodes the record at cntcode and moves cntcode past it. It returns true to keep going
        /// and false at an end-of-file record or on any exception. The layout is Intel HEX: ':'
        /// then length, a four-digit address and the type as hex pairs, then the data.
        /// </summary>
        private bool parserecord()
        {
            string codeline;
            int datalength;
            int baseaddr;
            int val;

            int linecnt = 0;

            try
            {
                while ((allcode[cntcode + linecnt] != ':') || (linecnt == 0)) linecnt++;
                codeline = allcode.Substring(cntcode, linecnt);
                cntcode += linecnt;

                // Characters 7-8 hold the record type.
                val = (chartoint(codeline[7]) << 4);
                val += chartoint(codeline[8]);

                if (val == 0)
                {
                    datalength = (chartoint(codeline[1]) << 4);
                    datalength += chartoint(codeline[2]);

                    // Four hex digits, each shifted in by 4 bits; e.g. "2800" gives 0x2800.
                    baseaddr = (chartoint(codeline[3]) << 4);
                    baseaddr += chartoint(codeline[4]);
                    baseaddr = (baseaddr << 4);
                    baseaddr += chartoint(codeline[5]);
                    baseaddr = (baseaddr << 4);
                    baseaddr += chartoint(codeline[6]);

                    for (int j = 0; j < datalength; j++)
                    {
                        // Data byte j is at characters 9+2j and 10+2j.
                        val = chartoint(codeline[9 + (j * 2)]);
                        val = (val << 4);
                        val += chartoint(codeline[10 + (j * 2)]);
                        // Each type-4 record adds 64 KB, and 0x2800 is subtracted, so with
                        // segment 1 address 0x2800 lands at hex[0]; with segment 2 address
                        // 0x0000 lands at 65536 - 0x2800 = 55296. A data record before any type-4
                        // record gives a negative index, which throws and ends parsing.
                        hex[baseaddr + j - 0x2800 + (segment - 1) * 65536] = (byte)val;
                    }
                    return true;
                }
                else if (val == 1)
                {
                    return false;
                }
                else if (val == 4)
                {
                    // The address a type-4 record carries is not read; each one just moves to the
                    // next 64 KB window.
                    segment++;
                    return true;
                }
                else
                {
                    // Other record types are skipped.
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Closes an open port first, since PortName cannot be changed on an open SerialPort, then
        /// refills the list.
        /// </summary>
        private void btn_reset_Click(object sender, EventArgs e)
        {
            string[] sPortName = SerialPort.GetPortNames();
            if (tempport.IsOpen)
            {
                tempport.Close();
                progressBar1.Value = 0;
            }
            Array.Sort(sPortName);
            comb_port.Items.Clear();

            foreach (string sName in sPortName)
            {
                tempport.PortName = sName;
                comb_port.Items.Add(sName);
            }
        }
        #region 发送数据
        /// <summary>
        /// After this, Recvbuf[0] reads 0xFF until a new byte arrives, and the next byte is stored
        /// at index 0.
        /// </summary>
        public void Clear_Recvbuf()
        {
            for (int i = 0; i < Recvbuf.Length; i++)
            {
                Recvbuf[i] = 0xFF;
            }
            recvcnt = 0;
        }
        /// <summary>
        /// Uses byte 2 as the frame length and sums bytes 0 to length-2 with byte wraparound,
        /// leaving out the last byte, where the sum is stored.
        /// </summary>
        public byte DataSum(byte[] array)
        {
            byte SUM = 0;
            int Len = array[2];
            for (int i = 0; i < Len- 1; i++)
                SUM += array[i];
            return SUM;
        }

        /// <summary>
        /// Decodes a one-byte reply: 0x06 acknowledges the last frame and triggers the next send
        /// according to step, 0xFF aborts and closes the port, and other bytes are dropped by
        /// resetting recvcnt.
        /// </summary>
        public void RecvDataOperation()
        {
            if (recvcnt == 1)
            {
                switch (Recvbuf[0])
                {
                    case 0x32:          //字符2 
                        recvcnt = 0;
                        break;
                    case 0x00:
                        recvcnt = 0;
                        break;

                    case 0xFF:
                        // Detaching before closing stops further events for this session.
                        tempport.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);
                        tempport.Close();
                        step = 0;
                        MessageBox.Show("Communication Error！", "Error");
                        Clear_Recvbuf();
                        break;
                    case 0x06:
                        recvcnt = 0;
                        // Starting at step 1, ACKs move step to 2 and then 3, each sending another
                        // connect frame, so three connect frames are acknowledged before the
                        // update command goes out.
                        if (step < 3)
                        {
                            step++;
                            recvcnt = 0;
                            tempport.Write(Send_Connect, 0, Send_Connect.Length);
                            Thread.Sleep(200);
                        }
                        else if (step == 3)
                        {  //准备下载程序
                            tempport.Write(Send_Update, 0, Send_Update.Length);
                            Thread.Sleep(200);
                            step = 4;

                        }
                        else if (step == 4)
                        {
                            // DataReceived runs on a serial-port thread, so the controls are
                            // updated through Invoke. Invoke waits for the delegate, so Sendbuf
                            // and sendcnt are filled before the Write below.
                            this.Invoke(new EventHandler(delegate
                            {
                                progressBar1.Value += 1;
                                g_writeblocks++;
                                txt_state.Text = g_writeblocks.ToString("000") + "/246";

                                // Bytes 0-2 carry the block offset high byte first, e.g. sendcnt
                                // 67584 gives 0x01, 0x08, 0x00.
                                Sendbuf[0] = (byte)(sendcnt >> 16);
                                Sendbuf[1] = (byte)(sendcnt >> 8);
                                Sendbuf[2] = (byte)(sendcnt & 0xFF);

                                for (int i = 0; i < 1024; i++)
                                {
                                    Sendbuf[3 + i] = hex[sendcnt + i];
                                }
                                Sendbuf[1027] = checksum(Sendbuf, Sendbuf.Length);
                                sendcnt += 1024;
                            }));
                            // The first block goes out on the ACK that answers Send_Update, with
                            // offset 0.
                            tempport.Write(Sendbuf, 0, Sendbuf.Length);
                            Thread.Sleep(200);
                            // After the 246th block sendcnt is 251904. The port is closed right
                            // after that write, and no reply to the last block is read.
                            if (sendcnt == hex.Length)
                            {
                                step = 5;
                                this.Invoke(new EventHandler(delegate
                                {
                                    txt_state.Text = "Completed！";
                                    progressBar1.Value = progressBar1.Maximum;
                                    progressBar1.Visible = false;
                                    progressBar1.Value = 0;
                                }));
                                tempport.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);
                                tempport.Close();
                            }
                        }
                        break;
                    default:
                        recvcnt = 0;
                        break;
                }

            }
        }
        #endregion
        #region 接收数据
        /// <summary>
        /// Reads one byte per event into Recvbuf. When the first buffered byte is 0x00, flgConnect
        /// stays true and sendcnt is reset. Any other byte clears flgConnect and goes to
        /// RecvDataOperation.
        /// </summary>
        public void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (tempport.IsOpen && tempport.BytesToRead > 0)
                {
                    Recvbuf[recvcnt++] = (byte)tempport.ReadByte();

                    if (Recvbuf[0] == 0x00)
                    {
                        sendcnt = 0;
                        flgConnect = true;
                        tempport.ReceivedBytesThreshold = 1;
                        Thread.Sleep(200);
                    }
                    else
                    {
                        flgConnect = false;
                        tempport.ReceivedBytesThreshold = 1;
                        Thread.Sleep(5);
                        RecvDataOperation();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in reading, or in the writes RecvDataOperation makes, ends the
                // session here.
                recvcnt = 0;
                tempport.Close();
                MessageBox.Show("Communication Error！", "Error");
            }
        }

        #endregion


        /// <summary>
        /// Opens the port and sends up to four connect frames 200 ms apart. The replies that follow
        /// drive the rest of the transfer from comm_DataReceived.
        /// </summary>
        private void btn_update_Click(object sender, EventArgs e)
        {
            if (comb_port.Text == "")
                MessageBox.Show("Please Select Comm Port！","Notice");
            else
            {
                 g_writeblocks = 0;
                 progressBar1.Value = 0;
                txt_state.ForeColor = Color.Green;
                progressBar1.Visible = true;
                    try
                    {

                        tempport.Dispose();
                        if (!tempport.IsOpen)
                            tempport.Open();
                        // Removing first keeps a single subscription across repeated clicks;
                        // removing a handler that is not attached does nothing.
                        tempport.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);
                        tempport.DataReceived += new SerialDataReceivedEventHandler(comm_DataReceived);
                        step = 1;
                        btn_update.Enabled = false;

                        sendcnt = 0;
                        // Set before the write; the reply handler clears it on another thread
                        // during the 200 ms sleep.
                        flgConnect = true;
                        tempport.Write(Send_Connect, 0, Send_Connect.Length);
                        Thread.Sleep(200);
                        // Resends the connect frame, with both buffers cleared, only while no
                        // non-zero reply has come in. Once a reply arrives, RecvDataOperation
                        // sends the further frames.
                        if (flgConnect)
                        {
                            sendcnt = 0;
                            tempport.DiscardOutBuffer();
                            tempport.DiscardInBuffer();
                            tempport.ReceivedBytesThreshold = 1;
                            tempport.Write(Send_Connect, 0, Send_Connect.Length);
                            Thread.Sleep(200);
                        }
                        if (flgConnect)
                        {
                            sendcnt = 0;
                            tempport.DiscardOutBuffer();
                            tempport.DiscardInBuffer();
                            tempport.ReceivedBytesThreshold = 1;
                            tempport.Write(Send_Connect, 0, Send_Connect.Length);
                            Thread.Sleep(200);
                        }
                        if (flgConnect)
                        {
                            sendcnt = 0;
                            tempport.DiscardOutBuffer();
                            tempport.DiscardInBuffer();
                            tempport.ReceivedBytesThreshold = 1;
                            tempport.Write(Send_Connect, 0, Send_Connect.Length);
                            Thread.Sleep(200);
                        }
                        // Still true after four frames means no non-zero reply arrived, so the
                        // port is released and the button re-enabled for another attempt.
                        if (flgConnect)
                        {
                            MessageBox.Show("Communication Error!");
                            btn_update.Enabled = true;
                            tempport.DataReceived -= new SerialDataReceivedEventHandler(comm_DataReceived);
                            tempport.Close();
                            tempport.Dispose();
                        }
                    }
                    catch (Exception)
                    {
                        tempport.Close();
                        txt_state.Text = "Error";
                        txt_state.ForeColor = Color.Red;
                        MessageBox.Show("Communication Error！","Error");
                    }
                }
            }

        private void comb_port_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Also sets DTR on the chosen port.
            tempport.PortName = comb_port.Text;
            tempport.BaudRate = 115200;
            tempport.DtrEnable = true;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Re-enables update, which otherwise stays disabled after a transfer starts, unless the
        /// connect attempt failed.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            btn_update.Enabled = true;
        }


        }
    }
