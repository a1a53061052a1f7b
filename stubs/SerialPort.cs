// Stand-in for System.IO.Ports.SerialPort, compiled in off Windows only: Mono's SerialPort never
// raises DataReceived. COM1 has a plain stand-in of the board's boot loader on its far end, COM2
// has nothing on it. Only the members UpDate calls are here.
using System.Collections.Generic;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort
    {
        private readonly Queue<byte> replies = new Queue<byte>();
        private int unannounced;
        private Thread events;
        private Board board;

        public event SerialDataReceivedEventHandler DataReceived;

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public bool DtrEnable { get; set; }
        public int ReceivedBytesThreshold { get; set; }
        public bool IsOpen { get; private set; }

        public int BytesToRead
        {
            get { lock (replies) { return replies.Count; } }
        }

        public static string[] GetPortNames()
        {
            return new string[] { "COM1", "COM2" };
        }

        public void Open()
        {
            lock (replies)
            {
                board = PortName == "COM1" ? new Board() : null;
                events = new Thread(RaiseEvents) { IsBackground = true };
                IsOpen = true;
                events.Start();
            }
        }

        public void Close()
        {
            lock (replies)
            {
                IsOpen = false;
                events = null;
                replies.Clear();
                unannounced = 0;
                Monitor.PulseAll(replies);
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            lock (replies)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("The port is closed.");
                if (board != null)
                {
                    byte[] frame = new byte[count];
                    Array.Copy(buffer, offset, frame, 0, count);
                    replies.Enqueue(board.Take(frame));
                    unannounced++;
                    Monitor.PulseAll(replies);
                }
            }
        }

        public int ReadByte()
        {
            lock (replies)
            {
                return replies.Dequeue();
            }
        }

        public void DiscardInBuffer()
        {
            lock (replies)
            {
                replies.Clear();
                unannounced = 0;
            }
        }

        public void DiscardOutBuffer()
        {
            // Writes reach the board at once, so nothing waits to be sent.
        }

        /// <summary>
        /// Raises DataReceived once per reply byte, until the port is closed or opened again.
        /// </summary>
        private void RaiseEvents()
        {
            Thread self = Thread.CurrentThread;
            while (true)
            {
                lock (replies)
                {
                    while (events == self && unannounced == 0)
                        Monitor.Wait(replies);
                    if (events != self)
                        return;
                    unannounced--;
                }
                // System.dll's SerialDataReceivedEventArgs has no public constructor; UpDate
                // does not read it.
                SerialDataReceivedEventHandler handler = DataReceived;
                if (handler != null)
                    handler(this, null);
            }
        }

        /// <summary>
        /// The boot loader: acknowledges frames until the update command, then writes each
        /// 1024-byte block at its offset and, after 246 blocks, the whole image to COM1.bin in the
        /// working folder.
        /// </summary>
        private class Board
        {
            private readonly byte[] image = new byte[251904];
            private bool updating;
            private int blocks;

            public byte Take(byte[] frame)
            {
                if (!updating)
                {
                    if (frame.Length < 3 || frame[2] != frame.Length || frame[frame.Length - 1] != Sum(frame, frame.Length - 1))
                        return 0xFF;
                    updating = frame[1] == 0x02;
                    return 0x06;
                }
                // Bytes 0-2 hold the block's offset in the image, high byte first.
                int offset = frame[0] << 16 | frame[1] << 8 | frame[2];
                if (frame.Length != 1028 || offset + 1024 > image.Length || frame[1027] != (byte)(Sum(frame, 1027) + 0x48))
                    return 0xFF;
                Array.Copy(frame, 3, image, offset, 1024);
                if (++blocks == image.Length / 1024)
                    File.WriteAllBytes("COM1.bin", image);
                return 0x06;
            }

            private static byte Sum(byte[] frame, int length)
            {
                byte sum = 0;
                for (int i = 0; i < length; i++)
                    sum += frame[i];
                return sum;
            }
        }
    }
}
