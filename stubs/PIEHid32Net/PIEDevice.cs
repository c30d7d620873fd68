// Stand-in for the HID device library (PIEHid32Net.dll) and the keypads behind it, which cannot be had on
// this machine. It is driven by files and has no device logic of its own:
//   PIEHID_STUB_DIR      a folder with one subfolder per simulated device (unset or empty: no device).
//   <device>/device.txt  Key=Value lines: Pid, HidUsagePage, ReadLength, WriteLength (a missing key is 0;
//                        other keys, such as Vid, are ignored).
//   <device>/input       after SetupInterface, each line appended (bytes in hex, space-separated) is one
//                        input report: handed to the data callback (unless callNever) and queued for
//                        ReadData/BlockingReadData. The last line already there when SetupInterface runs is
//                        the report the device holds when it is opened (ReadLast reads it; no callback).
//   <device>/replies     lines "<hex prefix> => <hex report>": a WriteData whose report starts with the
//                        prefix makes each such report input, in file order, as the device's answer.
//   <device>/output      WriteData appends each written report as one hex line.
// Removing the device folder unplugs the device: reads return 307 and the error callback gets 307.
// Input reports are padded with zeros or cut to ReadLength; byte 0 is the report ID. Return codes: 0 done,
// 304 no report (in time), 307 device gone or interface not open. Lines that are blank or start with '#'
// are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace PIEHid32Net
{
    /// <summary>
    /// Receives the input reports of an open device.
    /// </summary>
    public interface PIEDataHandler
    {
        void HandlePIEHidData(byte[] data, PIEDevice sourceDevice, int error);
    }

    /// <summary>
    /// Receives the errors of an open device (307: the device is gone).
    /// </summary>
    public interface PIEErrorHandler
    {
        void HandlePIEHidError(PIEDevice sourceDevice, int error);
    }

    /// <summary>
    /// One simulated device: a subfolder of PIEHID_STUB_DIR.
    /// </summary>
    public class PIEDevice
    {
        private const int MaxQueued = 4096;

        private readonly string folder;
        private readonly object sync = new object();
        private readonly Queue<byte[]> reports = new Queue<byte[]>();
        private readonly Queue<byte[]> callbacks = new Queue<byte[]>();
        private byte[] lastReport;
        private bool open;
        private int session;
        private long inputPosition;
        private PIEDataHandler dataHandler;
        private PIEErrorHandler errorHandler;

        /// <summary>
        /// A report equal to the one before it is dropped.
        /// </summary>
        public bool suppressDuplicateReports;

        /// <summary>
        /// No data callbacks; reports are still queued for the reads.
        /// </summary>
        public bool callNever;

        public int Pid { get; private set; }
        public int HidUsagePage { get; private set; }
        public int ReadLength { get; private set; }
        public int WriteLength { get; private set; }

        private PIEDevice(string folder)
        {
            this.folder = folder;
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "device.txt")))
            {
                string[] keyValue = line.Split(new[] { '=' }, 2);
                if (keyValue.Length < 2)
                {
                    continue;
                }
                int value = Convert.ToInt32(keyValue[1].Trim());
                switch (keyValue[0].Trim())
                {
                    case "Pid": Pid = value; break;
                    case "HidUsagePage": HidUsagePage = value; break;
                    case "ReadLength": ReadLength = value; break;
                    case "WriteLength": WriteLength = value; break;
                }
            }
        }

        #region Enumeration
        /// <summary>
        /// One device per subfolder of PIEHID_STUB_DIR that holds a device.txt, in name order.
        /// </summary>
        public static PIEDevice[] EnumeratePIE()
        {
            string dir = Environment.GetEnvironmentVariable("PIEHID_STUB_DIR");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return new PIEDevice[0];
            }
            return Directory.GetDirectories(dir)
                .Where(d => File.Exists(Path.Combine(d, "device.txt")))
                .OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => new PIEDevice(d))
                .ToArray();
        }
        #endregion

        #region Open / Close
        public int SetupInterface()
        {
            lock (sync)
            {
                if (open)
                {
                    return 0;
                }
                if (!Directory.Exists(folder))
                {
                    return 307;
                }
                reports.Clear();
                callbacks.Clear();
                lastReport = null;
                string inputPath = Path.Combine(folder, "input");
                string text = File.Exists(inputPath) ? ReadShared(inputPath, 0) : "";
                inputPosition = text.Length;
                byte[] held = text.Split('\n').Select(ParseHex).LastOrDefault(r => r != null);
                if (held != null)
                {
                    lastReport = ToReadLength(held);
                }
                open = true;
                session++;
                int mySession = session;
                Thread watcher = new Thread(() => Watch(mySession));
                watcher.IsBackground = true;
                watcher.Start();
            }
            return 0;
        }

        public void CloseInterface()
        {
            lock (sync)
            {
                open = false;
                Monitor.PulseAll(sync);
            }
        }

        public void SetDataCallback(PIEDataHandler handler)
        {
            dataHandler = handler;
        }

        public void SetErrorCallback(PIEErrorHandler handler)
        {
            errorHandler = handler;
        }
        #endregion

        #region Write
        private static readonly object outputLock = new object();

        /// <summary>
        /// Appends the report to output and answers it from replies.
        /// </summary>
        public int WriteData(byte[] wData)
        {
            lock (sync)
            {
                if (!open)
                {
                    return 307;
                }
            }
            // Reports come from several threads (the runtime's timers among them), one at a time,
            // and the output stays readable meanwhile.
            lock (outputLock)
            {
                using (FileStream output = new FileStream(Path.Combine(folder, "output"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    byte[] line = Encoding.ASCII.GetBytes(ToHex(wData) + "\n");
                    output.Write(line, 0, line.Length);
                }
            }
            string repliesPath = Path.Combine(folder, "replies");
            if (File.Exists(repliesPath))
            {
                foreach (string line in File.ReadAllLines(repliesPath))
                {
                    string[] parts = line.Split(new[] { "=>" }, 2, StringSplitOptions.None);
                    byte[] prefix = ParseHex(parts[0]);
                    if (parts.Length == 2 && prefix != null && prefix.Length <= wData.Length
                        && prefix.SequenceEqual(wData.Take(prefix.Length)))
                    {
                        Receive(ParseHex(parts[1]));
                    }
                }
            }
            return 0;
        }

        public void SendLEDSausage()
        {
            File.AppendAllText(Path.Combine(folder, "output"), "SendLEDSausage\n");
        }
        #endregion

        #region Read
        /// <summary>
        /// The oldest queued report; 304 when none is queued.
        /// </summary>
        public int ReadData(ref byte[] data)
        {
            lock (sync)
            {
                if (!open)
                {
                    return 307;
                }
                if (reports.Count == 0)
                {
                    return 304;
                }
                CopyReport(reports.Dequeue(), ref data);
                return 0;
            }
        }

        /// <summary>
        /// The newest report received since SetupInterface; 304 when there is none.
        /// </summary>
        public int ReadLast(ref byte[] data)
        {
            lock (sync)
            {
                if (!open)
                {
                    return 307;
                }
                if (lastReport == null)
                {
                    return 304;
                }
                CopyReport(lastReport, ref data);
                return 0;
            }
        }

        /// <summary>
        /// The oldest queued report, waiting up to maxMillis for one; 304 on timeout.
        /// </summary>
        public int BlockingReadData(ref byte[] data, int maxMillis)
        {
            int end = Environment.TickCount + maxMillis;
            lock (sync)
            {
                while (open && reports.Count == 0)
                {
                    int left = end - Environment.TickCount;
                    if (left <= 0)
                    {
                        return 304;
                    }
                    Monitor.Wait(sync, left);
                }
                if (!open)
                {
                    return 307;
                }
                CopyReport(reports.Dequeue(), ref data);
                return 0;
            }
        }
        #endregion

        #region Files
        /// <summary>
        /// Polls the input file for appended lines and makes the data callbacks, until the interface
        /// is closed or the device folder is removed.
        /// </summary>
        private void Watch(int mySession)
        {
            string inputPath = Path.Combine(folder, "input");
            string pending = "";
            while (true)
            {
                lock (sync)
                {
                    if (!open || session != mySession)
                    {
                        return;
                    }
                }
                if (!Directory.Exists(folder))
                {
                    lock (sync)
                    {
                        open = false;
                        Monitor.PulseAll(sync);
                    }
                    if (errorHandler != null)
                    {
                        errorHandler.HandlePIEHidError(this, 307);
                    }
                    return;
                }
                if (File.Exists(inputPath))
                {
                    if (new FileInfo(inputPath).Length < inputPosition)
                    {
                        // The file was written anew: read it from its start.
                        inputPosition = 0;
                        pending = "";
                    }
                    string added = ReadShared(inputPath, inputPosition);
                    inputPosition += added.Length;
                    string[] lines = (pending + added).Split('\n');
                    pending = lines[lines.Length - 1];
                    for (int i = 0; i < lines.Length - 1; i++)
                    {
                        byte[] report = ParseHex(lines[i]);
                        if (report != null)
                        {
                            Receive(report);
                        }
                    }
                }
                while (true)
                {
                    byte[] report;
                    lock (sync)
                    {
                        if (callbacks.Count == 0 || !open || session != mySession)
                        {
                            break;
                        }
                        report = callbacks.Dequeue();
                    }
                    dataHandler.HandlePIEHidData(report, this, 0);
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Takes one input report: queues it for the reads and, unless callNever, for the data callback.
        /// </summary>
        private void Receive(byte[] report)
        {
            report = ToReadLength(report);
            lock (sync)
            {
                if (suppressDuplicateReports && lastReport != null && lastReport.SequenceEqual(report))
                {
                    return;
                }
                lastReport = report;
                reports.Enqueue(report);
                if (reports.Count > MaxQueued)
                {
                    reports.Dequeue();
                }
                if (!callNever && dataHandler != null)
                {
                    callbacks.Enqueue((byte[])report.Clone());
                }
                Monitor.PulseAll(sync);
            }
        }

        private static string ReadShared(string path, long position)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                stream.Seek(position, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(stream, Encoding.ASCII, false))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private byte[] ToReadLength(byte[] report)
        {
            byte[] sized = new byte[ReadLength];
            Array.Copy(report, sized, Math.Min(report.Length, ReadLength));
            return sized;
        }

        private void CopyReport(byte[] report, ref byte[] data)
        {
            if (data == null || data.Length < report.Length)
            {
                data = new byte[report.Length];
            }
            Array.Copy(report, data, report.Length);
        }

        private static byte[] ParseHex(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return null;
            }
            return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => Convert.ToByte(b, 16))
                .ToArray();
        }

        private static string ToHex(byte[] data)
        {
            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }
        #endregion
    }
}
