/*
 * Pushes a firmware image file to a networked device over TCP port 8080, using framed request and
 * acknowledge packets; two client classes differ in how wide the length field is and in which
 * steps they run. Each SendFile connects, asks the device to enter download mode, sends setup
 * packets, streams the file in numbered chunks that are each acknowledged, and ends with a
 * completion packet; the second class also polls program status before finishing. Every exchange
 * is a BeginSend or BeginReceive whose callback sets a ManualResetEvent in static arrays indexed
 * by Projector.Index, while the calling thread waits on that event with a timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace mdaTool
{
    /// <summary>上下定數據傳輸模塊</summary> 
    public static class FirmwareUpdateUtil
    {
        /// <summary>線程狀態定義</summary> 
        public class StateObject
        {
            /// <summary>
            /// Carries the socket and the event slot from a Begin call into its callback. DataSend,
            /// DataReceive and SendFile each create a fresh instance, so every asynchronous
            /// operation gets its own object and its own buffer.
            /// </summary>
            public Socket workSocket = null;
            /// <summary>
            /// 256 bytes is the most one reply can deliver here, because DataReceive posts exactly
            /// one read of this size.
            /// </summary>
            public const int BufferSize = 256;
            /// <summary>
            /// Receive target for DataReceive: a new zeroed array for each receive, so any bytes
            /// the reply does not fill read as 0. CheckReceiveData indexes into it directly, so its
            /// length bounds every position that method can test.
            /// </summary>
            public byte[] buffer = new byte[BufferSize];
            public StringBuilder sb = new StringBuilder();
            /// <summary>
            /// Slot in the connectDone, sendDone and receiveDone arrays; callbacks use it to signal
            /// the waiting thread of the matching projector.
            /// </summary>
            public int index;
        }

        /// <summary>傳輸模塊</summary> 
        public class FTClientCode
        {
            /// <summary>
            /// Fixed 8-byte request frames: header 0x4B 0xAC, a two-byte length of 4, a two-byte
            /// command, one payload byte, and tail 0xC8. The length counts every byte after the
            /// length field through the tail, which puts the tail at index length + 3, the position
            /// CheckReceiveData tests. The commands 0x000A, 0x00E0 and 0x000D match that method's
            /// Initial Transfer, Get Flash Data and Transfer Complete cases.
            /// </summary>
            private static byte[] InitialTransfer = new byte[8] { 0x4B, 0xAC, 0x00, 0x04, 0x00, 0x0A, 0x01, 0xC8 };
            private static byte[] GetFlashData = new byte[8] { 0x4B, 0xAC, 0x00, 0x04, 0x00, 0xE0, 0x01, 0xC8 };
            private static byte[] TransferEnd = new byte[8] { 0x4B, 0xAC, 0x00, 0x04, 0x00, 0x0D, 0x01, 0xC8 };
            /// <summary>
            /// Device TCP port SendFile connects to for every transfer in this class.
            /// </summary>
            private const int Port = 8080;
            /// <summary>
            /// 61440 equals the 61430-byte chunk size SendFile reads plus the 10 framing bytes of a
            /// data packet, which is the size of a full data frame.
            /// </summary>
            private const int MaxTransferSize = 61440;
            /// <summary>
            /// Wait handles shared by all transfers in this class and indexed by Projector.Index.
            /// SendFile replaces the three handles for its index at start, so an index must lie in
            /// 0..299, and two concurrent transfers with the same index would signal each other's
            /// waits.
            /// </summary>
            private static ManualResetEvent[] connectDone = new ManualResetEvent[300];
            private static ManualResetEvent[] sendDone = new ManualResetEvent[300];
            private static ManualResetEvent[] receiveDone = new ManualResetEvent[300];
            /// <summary>
            /// Last progress text written by any transfer in this class. It is one static field, so
            /// with several projectors running at once it holds whichever thread wrote last.
            /// </summary>
            public static string curMsg = "";

            /// <summary>傳送資料至Socket</summary> 
            /// <param name="client">Socket Client Pointer</param>
            /// <param name="TransferData">Transfer bytes data</param> 
            /// <param name="index">Thread Index</param> 
            private static void DataSend(Socket client, byte[] TransferData, int index)
            {
                // Starts an asynchronous send and returns at once; completion is reported only
                // through sendDone[index], which SendCallback sets. Callers reset that event
                // before calling, because a signal left over from an earlier send would satisfy
                // the next wait immediately.
                StateObject state = new StateObject();
                state.workSocket = client;
                state.index = index;
                // If BeginSend itself throws, nothing here catches it, so the exception travels up
                // to SendFile's handler.
                client.BeginSend(TransferData, 0, TransferData.Length, 0, new AsyncCallback(SendCallback), state);
            }

            /// <summary>傳送完畢callback function</summary> 
            /// <param name="ar">結果</param>
            private static void SendCallback(IAsyncResult ar)
            {
                try
                {
                    // Runs on a thread-pool thread when the send completes; the state object
                    // routes the signal to the right projector's event.
                    StateObject state = (StateObject)ar.AsyncState;
                    Socket client = state.workSocket;
                    int index = state.index;

                    // EndSend rethrows any socket error from the send. In that case sendDone is
                    // never set, the error goes to Util.Log, and the waiting caller reaches its
                    // timeout instead.
                    int bytesSent = client.EndSend(ar);

                    // Set only after EndSend returns, so the caller resumes once the socket has
                    // accepted the data.
                    sendDone[index].Set();
                }
                catch (Exception e)
                {
                    Util.Log( string.Format("[FTClientCode]: {0}", e.ToString()));
                }
            }

            /// <summary>接收來自Socket資料</summary> 
            /// <param name="client">Socket Client Pointer</param>
            /// <param name="index">Thread Index</param> 
            private static byte[] DataReceive(Socket client, int index)
            {
                // Posts one receive of up to 256 bytes into a fresh buffer and returns that buffer
                // immediately, before any data has arrived. The caller must wait on
                // receiveDone[index] before reading it; ReceiveCallback sets the event once the
                // read completes, and the bytes are then already in the returned array.
                StateObject state = new StateObject();
                state.workSocket = client;
                state.index = index;

                try
                {
                    // Only this single read is posted, so only the bytes it delivers land in the
                    // buffer, and the count it returns is not kept.
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
                }
                catch(Exception ex)
                {
                    // A failure to start the receive goes to Util.Log and the zeroed buffer is
                    // still returned; the event is never set, so the caller's wait times out.
                    Util.Log(string.Format("[FTClientCode]: {0}", ex.ToString()));
                }

                return state.buffer;
            }

            /// <summary>接收完畢callback function</summary> 
            /// <param name="ar">結果</param> 
            private static void ReceiveCallback(IAsyncResult ar)
            {
                try
                {
                    // Completes the read on a pool thread and wakes the waiting caller. The data
                    // is already in state.buffer, the same array DataReceive returned.
                    StateObject state = (StateObject)ar.AsyncState;
                    Socket client = state.workSocket;
                    int index = state.index;

                    // The event is set whatever count EndReceive reports, so a connection closed
                    // by the peer (count 0) also wakes the caller, with the buffer still zero.
                    int bytesRead = client.EndReceive(ar);
                    receiveDone[index].Set();
                }
                catch (Exception e)
                {
                    Util.Log(string.Format("[FTClientCode]: {0}", e.ToString()));
                }
            }

            /// <summary>檢查傳送功能</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            public static int CheckReceiveData(byte[] ClientSock)
            {
                // Validates a reply frame and maps it to a status: 0 for an acknowledgement whose
                // status bytes are zero, and 1 when a listed command carries nonzero status bytes.
                // Callers treat 0 as accepted, except GetFlashInfo, which treats 1 as the reply
                // that carries data.
                int result = 0;
                // Tail index = length + 3. For example, bytes 2–3 of 0x00 0x04 give 0 * 256 + 4 +
                // 3 = 7. The length must be at most 252 for that index to stay within the 256-byte
                // receive buffer.
                int PacketSize = (ClientSock[2] * 256) + ClientSock[3] + 3;
                // A frame whose header or tail byte does not match yields 0 at once, before the
                // command is examined.
                if ((ClientSock[0] != 0x4B) || (ClientSock[1] != 0xAC) || (ClientSock[PacketSize] != 0xC8))
                {
                    return result;
                }

                // The command is read big-endian from bytes 4–5. Commands without a case, and
                // listed commands whose status bytes are zero, leave the result at 0.
                switch (ClientSock[4] * 256 + ClientSock[5])
                {
                    case 0x0A: //Initial Transfer
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    case 0xE0: //Get Flash Data
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    case 0xE1: //Set Flash Data 
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    case 0xE2: //Set Image Data
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    // Only byte 6 is tested for the completion reply, so byte 7 may hold any
                    // value.
                    case 0x0D: //Transfer Complete
                        if (ClientSock[6] != 0x00)
                        {
                            result = 1;
                        }
                        break;
                    case 0xF1: //數據
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    case 0xF2: //結束暫存更新
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                }
                return result;
            }

            /// <summary>獲取Flash資訊</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            /// <param name="Projector">Check Projector Object</param> 
            private static byte[] GetFlashInfo(Socket ClientSock, ProjectorObject Projector)
            {
                // Sends the Get Flash Data request and returns the four bytes at reply offsets
                // 6–9. It returns null on a send or receive timeout, or when CheckReceiveData
                // gives anything but 1.
                curMsg = "Ask Projector for flash information...";

                byte[] flashinfo = null;

                // Reset comes before DataSend because the completion signal from this send can
                // arrive before WaitOne runs, and resetting afterwards would erase it.
                sendDone[Projector.Index].Reset();
                DataSend(ClientSock, GetFlashData, Projector.Index);
                // TimeSpan(0,0,0,300) is days, hours, minutes, seconds, so this is a 300-second
                // limit.
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                    return flashinfo;

                // The receive is armed only after the send has completed; the returned buffer is
                // read only after receiveDone fires.
                receiveDone[Projector.Index].Reset();
                byte[] received = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                    return flashinfo;
                
                // This reply carries data rather than a plain acknowledgement: nonzero bytes 6–7
                // make CheckReceiveData return 1, which is taken here as the sign that flash
                // information is present. A reply whose bytes 6 and 7 are both zero therefore
                // yields null.
                if (1 == CheckReceiveData(received))
                {
                    // Bytes 0–1 of this array become ATOPValue and bytes 2–3 become FlashValue in
                    // SetFlashInfo; all four are also echoed back in the 0x00E1 packet.
                    flashinfo = new byte[4];
                    flashinfo[0] = received[6];
                    flashinfo[1] = received[7];
                    flashinfo[2] = received[8];
                    flashinfo[3] = received[9];
                }
                return flashinfo;
            }

            /// <summary>設置Flash資訊到ATOP</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            /// <param name="Projector">Check Projector Object</param> 
            public static int SetFlashInfo(int BootloaderSize, Socket ClientSock, ProjectorObject Projector)
            {
                // Builds and sends the 16-byte 0x00E1 packet from the device's flash information
                // and a start value looked up in a parameter text file. Returns -1 if the flash
                // information could not be read, -2 if no parameter line gives a nonzero start, -3
                // on a send timeout and -4 on a reply timeout; otherwise it returns
                // CheckReceiveData's result (0 accepted, 1 rejected).
                byte[] flashinfo = GetFlashInfo(ClientSock, Projector);
                if (flashinfo == null)
                    return -1;

                int Offset = 0;
                string ATOPValue = "";
                string FlashValue = "";

                // Frame layout: 0–1 header, 2–3 length 12, 4–5 command 0x00E1, 6–7 BootloaderSize,
                // 8–9 start value from the file, 10–13 the four flash info bytes, 14 checksum, 15
                // tail. 4 + 12 gives the 16 bytes in total.
                byte[] SetFlash = new byte[16];
                Array.Clear(SetFlash, 0, 16);
                SetFlash[0] = 0x4B;                                  // Header
                SetFlash[1] = 0xAC;                                  // Header
                SetFlash[2] = (byte)(0x0C / 0x100);                  // Packet Length
                SetFlash[3] = (byte)(0x0C % 0x100);                  // Packet Length
                SetFlash[4] = 0x00;                                  // Command
                SetFlash[5] = 0xE1;                                  // Command
                // BootloaderSize is split big-endian; Convert.ToByte throws OverflowException for
                // values of 65536 or more, or below zero. Example: 300 gives 0x01, then 0x2C.
                Offset = BootloaderSize / 0x100;
                SetFlash[6] = Convert.ToByte(Offset);                // SubValue
                Offset = BootloaderSize % 0x100;
                SetFlash[7] = Convert.ToByte(Offset);                // SubValue
                //Get ATOP Record
                if (flashinfo[0] < 0x10)
                {
                    // Each byte is written as two uppercase hex digits after 0x, and a single
                    // digit is padded with 0, so bytes 0x01, 0x2C become "0x012C" and bytes 0xAB,
                    // 0x05 become "0xAB05". The text must match the field in the parameter file
                    // exactly after trimming, letter case included.
                    ATOPValue = "0x0" + string.Format("{0:X}", flashinfo[0]);
                    if (flashinfo[1] < 0x10)
                    {
                        ATOPValue = ATOPValue + "0" + string.Format("{0:X}", flashinfo[1]);
                    }
                    else
                    {
                        ATOPValue = ATOPValue + string.Format("{0:X}", flashinfo[1]);
                    }
                }
                else
                {
                    ATOPValue = "0x" + string.Format("{0:X}", flashinfo[0]);
                    if (flashinfo[1] < 0x10)
                    {
                        ATOPValue = ATOPValue + "0" + string.Format("{0:X}", flashinfo[1]);
                    }
                    else
                    {
                        ATOPValue = ATOPValue + string.Format("{0:X}", flashinfo[1]);
                    }
                }

                //Get Flash ID
                if (flashinfo[2] < 0x10)
                {
                    // FlashValue uses the same four-digit form built from bytes 2–3 and is matched
                    // against field 1 of each line, before ATOPValue is tested.
                    FlashValue = "0x0" + string.Format("{0:X}", flashinfo[2]);
                    if (flashinfo[3] < 0x10)
                    {
                        FlashValue = FlashValue + "0" + string.Format("{0:X}", flashinfo[3]);
                    }
                    else
                    {
                        FlashValue = FlashValue + string.Format("{0:X}", flashinfo[3]);
                    }
                }
                else
                {
                    FlashValue = "0x" + string.Format("{0:X}", flashinfo[2]);
                    if (flashinfo[3] < 0x10)
                    {
                        FlashValue = FlashValue + "0" + string.Format("{0:X}", flashinfo[3]);
                    }
                    else
                    {
                        FlashValue = FlashValue + string.Format("{0:X}", flashinfo[3]);
                    }
                }

                // Reset to 0 so that it can serve as the not-found marker after the file scan.
                Offset = 0;

                System.IO.StreamReader TxtFile;
                // The file sits in an external folder beside the running assembly and is chosen by
                // Projector.FlashDeviceParameters. If the file is absent, the StreamReader
                // constructor throws and the exception leaves this method.
                TxtFile = new System.IO.StreamReader(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\external\\FlashDeviceParameters_" + Projector.FlashDeviceParameters + ".txt");
                string TxtFileData;
                // Fields are comma-separated and counted from 0: field 1 must equal FlashValue,
                // field 4 must equal ATOPValue, and field 5 is parsed as the decimal start value,
                // with a further comma required after it. Example: with FlashValue "0xC840" and
                // ATOPValue "0x0102", the line "id,0xC840,a,b,0x0102,4096,end" gives Offset 4096.
                // The first matching line wins.
                while ((TxtFileData = TxtFile.ReadLine()) != null)
                {
                    if ((TxtFileData.Length > 0) && (TxtFileData.IndexOf(",") > -1))
                    {
                        // Drops field 0. Each later Substring strips one more leading field, so
                        // every test sees the next field at the front of the string.
                        TxtFileData = TxtFileData.Substring(TxtFileData.IndexOf(",") + 1);
                        if ((TxtFileData.IndexOf(",") > -1) && (TxtFileData.Substring(0, TxtFileData.IndexOf(",")).Trim() == FlashValue))
                        {
                            if (TxtFileData.IndexOf(",") > -1)
                            {
                                TxtFileData = TxtFileData.Substring(TxtFileData.IndexOf(",") + 1);
                                if (TxtFileData.IndexOf(",") > -1)
                                {
                                    TxtFileData = TxtFileData.Substring(TxtFileData.IndexOf(",") + 1);
                                    if (TxtFileData.IndexOf(",") > -1)
                                    {
                                        TxtFileData = TxtFileData.Substring(TxtFileData.IndexOf(",") + 1);
                                        if ((TxtFileData.IndexOf(",") > -1) && (TxtFileData.Substring(0, TxtFileData.IndexOf(",")).Trim() == ATOPValue))
                                        {
                                            if (TxtFileData.IndexOf(",") > -1)
                                            {
                                                TxtFileData = TxtFileData.Substring(TxtFileData.IndexOf(",") + 1);
                                                if (TxtFileData.IndexOf(",") > -1)
                                                {
                                                    // Convert.ToInt32 throws FormatException on a
                                                    // non-numeric field, which ends the whole method
                                                    // with that exception.
                                                    Offset = Convert.ToInt32(TxtFileData.Substring(0, TxtFileData.IndexOf(",")).Trim());
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                TxtFile.Close();

                // Also reached when the matching line's start field is 0, which cannot be told
                // apart from no match.
                if (Offset == 0)
                {//找不到對應值
                    return -2;
                }

                // The start value must be below 65536 to fit two bytes; for example, 4096 becomes
                // 0x10, 0x00.
                SetFlash[8] = Convert.ToByte(Offset / 0x100);        // Start
                SetFlash[9] = Convert.ToByte(Offset % 0x100);        // Start

                SetFlash[10] = flashinfo[0];                         // Data
                SetFlash[11] = flashinfo[1];                         // Data
                SetFlash[12] = flashinfo[2];                         // Data
                SetFlash[13] = flashinfo[3];                         // Data

                // The checksum covers bytes 6–13 (sub value, start value and flash info), summed
                // modulo 256; header, length and command are left out.
                SetFlash[14] = GetCheckSUM(SetFlash, 6, 8);          //Check SUM
                SetFlash[15] = 0xC8;                                 // Tail

                //傳送 0x00E1 封包
                curMsg = "Transfer flash data to Projector...";
                // Same reset, send, wait, reset, receive, wait sequence as GetFlashInfo, with
                // distinct negative codes so that SendFile can tell the failures apart.
                sendDone[Projector.Index].Reset();
                DataSend(ClientSock, SetFlash, Projector.Index);
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -3;
                }

                //接收ACK
                receiveDone[Projector.Index].Reset();
                byte[] received = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -4;
                }

                return CheckReceiveData(received);
            }

            /// <summary>設置Image資訊到ATOP</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            /// <param name="BootloaderSize">Flash Offset</param>            
            /// <param name="IMGPath">Image File Path</param>
            /// <param name="Projector">Check Projector Object</param> 
            public static int SetIMGInfo(int BootloaderSize, string IMGPath, Socket ClientSock, ProjectorObject Projector)
            {
                // Sends the 15-byte 0x00E2 packet, which carries the image file's length and a
                // checksum of the image after the bootloader region. Layout: 0–1 header, 2–3
                // length 11, 4–5 command, 6–9 file length, 10–13 checksum, 14 tail. Returns -1 if
                // the length needs more than eight hex digits, -3 or -4 on a send or reply
                // timeout, and otherwise CheckReceiveData's result.
                byte[] SetIMG = new byte[15];
                Array.Clear(SetIMG, 0, 15);
                SetIMG[0] = 0x4B;                                  // Header
                SetIMG[1] = 0xAC;                                  // Header
                SetIMG[2] = (byte)(0x0B / 0x100);                  // Packet Length
                SetIMG[3] = (byte)(0x0B % 0x100);                  // Packet Length
                SetIMG[4] = 0x00;                                  // Command
                SetIMG[5] = 0xE2;                                  // Command
                //Start Address
                System.IO.FileStream DataFile = System.IO.File.OpenRead(IMGPath);
                long FileLength = DataFile.Length;
                // The length is packed by formatting it as hex and converting two digits per byte
                // from the right, which gives a 32-bit big-endian value. Example: 107187 bytes is
                // "1A2B3" (5 digits), packed as 0x00, 0x01, 0xA2, 0xB3.
                string TransferValue = FileLength.ToString("X");

                // A length needing 9 or more hex digits (4 GiB and up) closes the file and returns
                // -1. An empty file formats as "0" and is packed as four zero bytes.
                if ((TransferValue.Length > 0) && (TransferValue.Length < 9))
                {
                    switch (TransferValue.Length)
                    {
                        case 1:
                        case 2:
                            SetIMG[6] = 0x00;
                            SetIMG[7] = 0x00;
                            SetIMG[8] = 0x00;
                            // With one or two digits the whole string becomes the low byte, so "A"
                            // gives 0x0A.
                            SetIMG[9] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length), 16);
                            break;
                        case 3:
                        case 4:
                            SetIMG[6] = 0x00;
                            SetIMG[7] = 0x00;
                            SetIMG[8] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 2), 16);
                            SetIMG[9] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        case 5:
                        case 6:
                            SetIMG[6] = 0x00;
                            SetIMG[7] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 4), 16);
                            SetIMG[8] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[9] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        case 7:
                        case 8:
                            SetIMG[6] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 6), 16);
                            SetIMG[7] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 6, 2), 16);
                            SetIMG[8] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[9] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        default:
                            SetIMG[6] = 0x00;
                            SetIMG[7] = 0x00;
                            SetIMG[8] = 0x00;
                            SetIMG[9] = 0x00;
                            break;
                    }
                }
                else
                {
                    DataFile.Close();
                    return -1;
                }

                //CheckSum
                System.IO.BinaryReader br = new System.IO.BinaryReader(DataFile);
                // Convert.ToInt32 throws OverflowException for files larger than int.MaxValue
                // bytes; the entire file is read into memory in one call.
                int filesize = Convert.ToInt32(DataFile.Length);
                byte[] byts = br.ReadBytes(filesize);
                long CheckSum = 0;
                // The start index is BootloaderSize multiplied by 0x400 (1024), so the sum skips
                // that many leading bytes. Example: BootloaderSize 64 starts at offset 65536, and
                // if the file is shorter than that the loop does not run and the checksum is 0.
                for (long i = BootloaderSize*0x400; i < byts.Length; i++)
                {
                    CheckSum = CheckSum + byts[i];
                }

                TransferValue = "";
                // The sum is a plain byte total kept in a long and packed like the length. With
                // more than eight hex digits only the last eight, that is the low 32 bits, are
                // kept. Example: a sum of 0x12345 gives 0x00, 0x01, 0x23, 0x45.
                TransferValue = CheckSum.ToString("X");
                if (TransferValue.Length > 0)
                {
                    switch (TransferValue.Length)
                    {
                        case 1:
                        case 2:
                            SetIMG[10] = 0x00;
                            SetIMG[11] = 0x00;
                            SetIMG[12] = 0x00;
                            SetIMG[13] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length), 16);
                            break;
                        case 3:
                        case 4:
                            SetIMG[10] = 0x00;
                            SetIMG[11] = 0x00;
                            SetIMG[12] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 2), 16);
                            SetIMG[13] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        case 5:
                        case 6:
                            SetIMG[10] = 0x00;
                            SetIMG[11] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 4), 16);
                            SetIMG[12] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[13] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        case 7:
                        case 8:
                            SetIMG[10] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 6), 16);
                            SetIMG[11] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 6, 2), 16);
                            SetIMG[12] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[13] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        default:
                            SetIMG[10] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 8, 2), 16);
                            SetIMG[11] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 6, 2), 16);
                            SetIMG[12] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[13] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                    }
                }
                else
                {
                    br.Close();
                    DataFile.Close();
                    return -2;
                }
                // Both readers are closed before any network traffic, so the file is not held open
                // while the code waits for the device.
                br.Close();
                DataFile.Close();

                SetIMG[14] = 0xC8;                                 // Tail

                //傳送 0x00E2 封包
                curMsg = "Transfer flash data to Projector...";
                Util.Log(curMsg);

                // Send and reply each get a 300-second limit, with the same -3 and -4 codes as
                // SetFlashInfo.
                sendDone[Projector.Index].Reset();
                DataSend(ClientSock, SetIMG, Projector.Index);
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -3;
                }

                //接收ACK
                receiveDone[Projector.Index].Reset();
                byte[] received = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -4;
                }

                return CheckReceiveData(received);
            }

            /// <summary> 進入燒錄模式 </summary>
            /// <param name="ClientSock">Socket Client</param>
            /// <param name="Projector">Check Projector Object</param>
            public static int FWUpgradeMode(Socket ClientSock, ProjectorObject Projector)
            {
                // Sends the InitialTransfer request and reads the acknowledgement. Returns -1 on a
                // send timeout, -2 on a reply timeout, and otherwise CheckReceiveData's result,
                // which is 0 when reply bytes 6 and 7 are both zero.
                curMsg = "Ask Projector into download mode...";
                Util.Log( curMsg );
                sendDone[Projector.Index].Reset();
                DataSend(ClientSock, InitialTransfer, Projector.Index);
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    Util.Log("Send Fail");
                    return -1;
                }

                receiveDone[Projector.Index].Reset();
                byte[] received = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    Util.Log("Receive Fail");
                    return -2;
                }

                return CheckReceiveData(received);
            }
            
            /// <summary>檢查傳送ACK</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            /// <param name="Projector">Check Projector Object</param> 
            public static int TransferComplete(Socket ClientSock, ProjectorObject Projector)
            {
                // Final handshake after all chunks: sends TransferEnd and checks the 0x000D reply,
                // where only byte 6 decides the result. -1 and -2 are the send and reply timeouts.
                sendDone[Projector.Index].Reset();
                DataSend(ClientSock, TransferEnd, Projector.Index);
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -1;
                }

                receiveDone[Projector.Index].Reset();
                byte[] received = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -2;
                }

                return CheckReceiveData(received);
            }

            /// <summary>獲取CRC值</summary> 
            /// <param name="ArrayData">data</param>
            /// <param name="Start">start index</param> 
            /// <param name="Length">length</param> 
            public static byte GetCheckSUM(byte[] ArrayData, int Start, int Length)
            {
                // Returns the sum of Length bytes starting at Start, modulo 256. Masking after
                // each addition keeps crc within 0–255, so Convert.ToByte never overflows.
                // Example: 0xF0 and 0x20 sum to 0x110, giving 0x10. Length 0 returns 0; a Start +
                // Length beyond the array throws IndexOutOfRangeException.
                int crc = 0;
                for (int i = 0; i < Length; i++)
                {
                    crc = crc + ArrayData[Start + i];
                    crc = crc & 0xFF;
                }
                return Convert.ToByte(crc);
            }

            /// <summary>傳送檔案</summary> 
            /// <param name="fileName">file name</param>
            /// <param name="Projector">Check Projector Object</param>
            /// <param name="BootloaderSize">Bootloader Size</param> 
            public static void SendFile(string fileName, ProjectorObject Projector, int BootloaderSize, CancellationToken token)
            {
                // Runs one full update for a projector on the calling thread and reports only
                // through Projector.Status, the progress values and Util calls; it returns
                // nothing. Fresh unsignalled handles replace any left in this index's slots from
                // an earlier run, so a stale signal cannot satisfy the first waits.
                connectDone[Projector.Index] = new ManualResetEvent(false);
                sendDone[Projector.Index] = new ManualResetEvent(false);
                receiveDone[Projector.Index] = new ManualResetEvent(false);

                try
                {
                    // The registered callback runs when Cancel is called, or at once if the token
                    // is already cancelled, and writes the CANCELED status. Disposing the
                    // registration at the end of the using block stops later cancellations from
                    // touching Status. Cancellation itself only takes effect at the
                    // IsCancellationRequested checks below, which throw
                    // OperationCanceledException.
                    using (token.Register(() =>
                    {
                        int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CANCELED);
                        Projector.Status = _status;
                        Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                    }))
                    {
                        try
                        {
                            // Status moves through START, INITIAL, SET_FLASH_DATA, SET_IMG_DATA,
                            // START_TRANSFER, TRANSFER and TRANSFER_COMPLETE. Each failure branch
                            // writes its own error status, shuts the socket down and returns.
                            Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_START);
                            IPEndPoint remoteEP = new IPEndPoint(Projector.ipAddress, Port);
                            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                            curMsg = "(FWUpdate) Connect to server ...";
                            connectDone[Projector.Index].Reset();
                            StateObject stateConnect = new FirmwareUpdateUtil.StateObject();
                            stateConnect.workSocket = client;
                            stateConnect.index = Projector.Index;
                            // ConnectCallback sets connectDone only when EndConnect succeeds, and
                            // a failed connect is only handed to Util.Log there. Failure therefore
                            // shows up here as the 10-second wait running out, which ends with
                            // ERROR_CONNECT.
                            client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), stateConnect);
                            if (!connectDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 10)))
                            {
                                int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CONNECT);
                                Projector.Status = _status;
                                Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                return;
                            }

                            string strPath = "";
                            // Splits the path into a directory prefix ending in '/' and a bare
                            // name; strPath + fileName afterwards is the original path with
                            // backslashes turned into '/'. Example: "C:\fw\img.bin" gives strPath
                            // "C:/fw/" and fileName "img.bin".
                            fileName = fileName.Replace("\\", "/");
                            while (fileName.IndexOf("/") > -1)
                            {
                                strPath = strPath + fileName.Substring(0, fileName.IndexOf("/") + 1);
                                fileName = fileName.Substring(fileName.IndexOf("/") + 1);
                            }

                            // Cancellation is checked only between steps; a step already waiting
                            // on the socket runs on until it completes or times out.
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_INITIAL);
                            // Any nonzero result, whether a -1 or -2 timeout or a 1 from a
                            // rejecting reply, becomes ERROR_INITIAL.
                            int resCode = FWUpgradeMode(client, Projector);
                            if (resCode != 0)
                            {
                                curMsg = "Projector can't switch into download mode.";
                                Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                                int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_INITIAL);
                                Projector.Status = _status;
                                Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                try
                                {
                                    // Shutdown can throw if the connection is already gone; the
                                    // catch keeps that from ending the method with an exception
                                    // after the error status is set.
                                    client.Shutdown(SocketShutdown.Both);
                                    client.Close();
                                    client = null;
                                }
                                catch (System.Exception ex)
                                {
                                    Util.Log(string.Format("[FTClientCode]: {0}", ex.ToString()));
                                }
                                return;
                            }
                            curMsg = "Projector reboot & into download mode...";
                            Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);

                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_SET_FLASH_DATA);
                            // Runs only after download mode has been acknowledged; its return
                            // codes are mapped to error statuses below.
                            resCode = SetFlashInfo(BootloaderSize, client, Projector);
                            if (resCode != 0)
                            {
                                curMsg = "Setting flash data error!!";
                                Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                                // -1 (no flash info) maps to GET_FLASH_PARAMETER, -2 (no parameter
                                // line) to READ_FLASH_DATA, and -3 or -4 (timeouts) to
                                // FLASH_SETTING. A result of 1 from a rejecting reply matches no
                                // case, so Status stays SET_FLASH_DATA while the socket is still
                                // closed and the method returns.
                                switch (resCode)
                                {
                                    case -1:
                                        {
                                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_GET_FLASH_PARAMETER);
                                            Projector.Status = _status;
                                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                        }
                                        break;
                                    case -2:
                                        {
                                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_READ_FLASH_DATA);
                                            Projector.Status = _status;
                                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                        }
                                        break;
                                    case -3:
                                    case -4:
                                        {
                                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_FLASH_SETTING);
                                            Projector.Status = _status;
                                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                        }
                                        break;
                                }
                                try
                                {
                                    client.Shutdown(SocketShutdown.Both);
                                    client.Close();
                                    client = null;
                                }
                                catch (System.Exception ex)
                                {
                                    Util.Log(string.Format("[FTClientCode]: {0}", ex.ToString()));
                                }
                                return;
                            }
                            curMsg = "Transfer Flash information to ATOP...";
                            Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);

                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_SET_IMG_DATA);
                            // Receives the recombined path. Any nonzero result, including -1 for
                            // an oversized file, becomes IMG_SETTING.
                            resCode = SetIMGInfo(BootloaderSize, strPath + fileName, client, Projector);
                            if (resCode != 0)
                            {
                                curMsg = "Setting IMG data error!!";
                                Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                                int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_IMG_SETTING);
                                Projector.Status = _status;
                                Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                try
                                {
                                    client.Shutdown(SocketShutdown.Both);
                                    client.Close();
                                    client = null;
                                }
                                catch (System.Exception ex)
                                {
                                    Util.Log(string.Format("[FTClientCode]: {0}", ex.ToString()));
                                }
                                return;
                            }
                            curMsg = "Transfer IMG information to PRJ...";
                            Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);

                            Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_START_TRANSFER);

                            int FileReadCount = 0;
                            int PackageCount = 0;
                            int Retry = 0;
                            // 61430 data bytes per chunk plus 10 framing bytes make each full data
                            // frame 61440 bytes, the value of MaxTransferSize. Example: a
                            // 100000-byte file gives 2 chunks, and the second one is 38570 bytes.
                            PackageCount = GetFilePackageCount(strPath + fileName, 61430);
                            // Progress is counted in chunks; ProgressValue is set to the number of
                            // chunks accepted so far.
                            Projector.ProgressMaxValue = PackageCount;
                            for (FileReadCount = 0; FileReadCount < PackageCount; FileReadCount++)
                            {
                                if (token.IsCancellationRequested)
                                {
                                    token.ThrowIfCancellationRequested();
                                }
                                curMsg = string.Format("File sending({0}/{1})...", FileReadCount + 1, PackageCount);

                                Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);
                                Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER);

                                Retry = 0;
                                resCode = 0;

                                // FileRead reopens the file for every chunk and returns the bytes
                                // starting at chunk index * 61430.
                                byte[] FileReadBuffer = FileRead(strPath + fileName, FileReadCount, 61430);
                                // Data frame: 0–1 header, 2–3 length (data + 6), 4–5 command
                                // 0x00F1, 6–7 chunk number counted from 1, 8 checksum of the data
                                // alone, then the data, then the tail. Example: a full chunk has
                                // length 61436 = 0xEFFC, so bytes 2–3 are 0xEF, 0xFC and the tail
                                // lands at index 61439 = 61436 + 3.
                                byte[] FileBuffer = new byte[FileReadBuffer.Length + 10];
                                Array.Clear(FileBuffer, 0, FileReadBuffer.Length + 10);
                                FileReadBuffer.CopyTo(FileBuffer, 9);
                                FileBuffer[0] = 0x4B;     // Header
                                FileBuffer[1] = 0xAC;     // Header
                                int value = (FileReadBuffer.Length + 6) / 0x100;
                                FileBuffer[2] = Convert.ToByte(value);    // Packet Length
                                value = (FileReadBuffer.Length + 6) % 0x100;
                                FileBuffer[3] = Convert.ToByte(value);    // Packet Length
                                FileBuffer[4] = 0x00;     // 0x00F1
                                FileBuffer[5] = 0xF1;     // 0x00F1
                                // Chunk numbers start at 1; Convert.ToByte throws once the number
                                // passes 65535.
                                value = (FileReadCount + 1) / 0x100;
                                FileBuffer[6] = Convert.ToByte(value);    // Offset
                                value = (FileReadCount + 1) % 0x100;
                                FileBuffer[7] = Convert.ToByte(value);    // Offset
                                FileBuffer[8] = GetCheckSUM(FileReadBuffer, 0, FileReadBuffer.Length);
                                FileBuffer[FileReadBuffer.Length + 9] = 0xC8;     // Tail

                                // Up to three attempts per chunk, repeated only when the device's
                                // reply is a rejection (result 1). A send timeout (5 seconds) or a
                                // reply timeout (1 minute) ends the whole transfer without a
                                // retry.
                                while (Retry < 3)
                                {
                                    Retry = Retry + 1;
                                    //傳送傳輸數據
                                    sendDone[Projector.Index].Reset();
                                    DataSend(client, FileBuffer, Projector.Index);
                                    // TimeSpan(0,0,5) is hours, minutes, seconds: five seconds for
                                    // the chunk to be handed to the socket.
                                    if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 5)))
                                    {
                                        int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER_TIMEOUT);
                                        Projector.Status = _status;
                                        Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                        try
                                        {
                                            client.Shutdown(SocketShutdown.Both);
                                            client.Close();
                                            client = null;
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Util.Log(string.Format("[FTClientCode]: {0}", ex.ToString()));
                                        }
                                        return;
                                    }

                                    receiveDone[Projector.Index].Reset();
                                    byte[] received = DataReceive(client, Projector.Index);
                                    if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 1, 0)))
                                    {
                                        int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_RECEIVE_TIMEOUT);
                                        Projector.Status = _status;
                                        Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                        try
                                        {
                                            client.Shutdown(SocketShutdown.Both);
                                            client.Close();
                                            client = null;
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Util.Log(string.Format("[FTClientCode]: {0}", ex.ToString()));
                                        }
                                        return;
                                    }
                                    // 0 accepts the chunk and leaves the retry loop; otherwise the
                                    // same frame, with the same chunk number, is sent again.
                                    resCode = CheckReceiveData(received);
                                    if (resCode == 0)
                                    {
                                        break;
                                    }
                                }
                                // Three rejections of one chunk end the transfer with
                                // ERROR_TRANSFER.
                                if (resCode != 0)
                                {
                                    curMsg = string.Format("Data Transfer fail @ ({0}/{1})...", FileReadCount + 1, PackageCount);
                                    Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                                    int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER);
                                    Projector.Status = _status;
                                    Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                    try
                                    {
                                        client.Shutdown(SocketShutdown.Both);
                                        client.Close();
                                        client = null;
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Util.Log(string.Format("[FTClientCode]: {0}", ex.ToString()));
                                    }
                                    return;
                                }

                                // Updated only after the chunk is accepted, so an aborted run
                                // leaves the count of chunks actually delivered.
                                Projector.ProgressValue = FileReadCount + 1;
                            }

                            // Sent after the last chunk, or straight after the setup packets when
                            // the file is empty and PackageCount is 0.
                            resCode = TransferComplete(client, Projector);
                            if (resCode != 0)
                            {
                                curMsg = "Projector Transfer fail @ Complete section.";
                                Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                                int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_COMPLETE);
                                Projector.Status = _status;
                                Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                try
                                {
                                    client.Shutdown(SocketShutdown.Both);
                                    client.Close();
                                    client = null;
                                }
                                catch (System.Exception ex)
                                {
                                    Util.Log(string.Format("[FTClientCode]: {0}", ex.ToString()));
                                }
                                return;
                            }

                            // The success status is set before the socket is closed, so a failure
                            // while closing only reaches Util.Log and does not change it.
                            curMsg = "Firmware Transfer success.";
                            Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);
                            Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE);

                            try
                            {
                                client.Shutdown(SocketShutdown.Both);
                                client.Close();
                                client = null;
                            }
                            catch (System.Exception ex)
                            {
                                Util.Log(ex.ToString());
                                return;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Exceptions from any step land here, including
                            // OperationCanceledException from the cancellation checks, so
                            // ERROR_TRANSFER replaces the CANCELED status written earlier by the
                            // registration callback.
                            Util.Log(ex.ToString());
                            {
                                int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER);
                                Projector.Status = _status;
                                Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Reached only if the registration or the inner handler itself throws; only
                    // the stack trace is passed on and Status is not changed.
                    Util.Log(ex.StackTrace.ToString());
                    
                }             
            }

            /// <summary>
            /// Completes the asynchronous connect on a pool thread and wakes SendFile through
            /// connectDone[index]. On failure it only calls Util.Log, which leaves SendFile to time
            /// out.
            /// </summary>
            private static void ConnectCallback(IAsyncResult ar)
            {
                try
                {
                    // Retrieve the socket from the state object.
                    StateObject state = (StateObject)ar.AsyncState;
                    Socket client = state.workSocket;
                    int index = state.index;

                    // Complete the connection.
                    client.EndConnect(ar);
                    connectDone[index].Set();

                    curMsg = "Connect to server success...";
                }
                catch (System.Exception ex)
                {
                    Util.Log(ex.ToString());
                }
            }

            /// <summary>檔案讀取</summary> 
            /// <param name="path">檔案路徑</param>
            /// <param name="packageSize">包大小</param> 
            private static int GetFilePackageCount(string path, long packageSize)
            {
                // Returns how many chunks of packageSize the file needs, rounding up: 122860 bytes
                // with size 61430 is exactly 2, while 122861 bytes gives 3. An empty file gives 0.
                // Convert.ToInt32 throws if the count exceeds the int range.
                int count = 0;
                long flength = 0;

                using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
                {
                    flength = fs.Length;
                    if (flength % packageSize > 0)
                    {
                        count = Convert.ToInt32(flength / packageSize) + 1;
                    }
                    else
                    {
                        count = Convert.ToInt32(flength / packageSize);
                    }
                }
                return count;
            }

            /// <summary>檔案讀取</summary> 
            /// <param name="path">檔案路徑</param>
            /// <param name="index">讀取包編號</param> 
            /// <param name="size">讀取包大小</param> 
            private static byte[] FileRead(string path, int index, long size)
            {
                // Returns chunk number index: size bytes from offset index * size, or only the
                // remaining bytes for the last chunk. Example: for a 100000-byte file with size
                // 61430, index 1 would end at 122860, past the file, so a 38570-byte buffer is
                // read from offset 61430. A start beyond the end gives a negative size, and the
                // allocation throws.
                byte[] FileBuffer = null;
                long flength = 0;

                // index is promoted to long by the multiplication with size, so offsets for large
                // files do not overflow int.
                flength = (index * size) + size;
                using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
                {
                    if (flength > fs.Length)
                    {
                        FileBuffer = new byte[(fs.Length - (index * size))];
                    }
                    else
                    {
                        FileBuffer = new byte[size];
                    }

                    fs.Seek((index * size), System.IO.SeekOrigin.Begin);
                    fs.Read(FileBuffer, 0, FileBuffer.Length);
                }
                return FileBuffer;
            }

        }

        /// <summary>特別款項目模塊</summary> 
        public class FTClientCode958
        {
            /// <summary>
            /// 10-byte request frames with a four-byte length: header 0x4B 0xAC, length 4 in bytes
            /// 2–5, command in bytes 6–7, one payload byte, and tail 0xC8 at index length + 5. The
            /// three initial frames differ only in that payload byte; FWUpgradeMode picks
            /// InitialLANTransfer or InitialDLPTransfer by its type argument.
            /// </summary>
            private static byte[] InitialLANTransfer = new byte[10] { 0x4B, 0xAC, 0x00, 0x00, 0x00, 0x04, 0x00, 0x0A, 0x02, 0xC8 };
            private static byte[] InitialMCUTransfer = new byte[10] { 0x4B, 0xAC, 0x00, 0x00, 0x00, 0x04, 0x00, 0x0A, 0x03, 0xC8 };
            private static byte[] InitialDLPTransfer = new byte[10] { 0x4B, 0xAC, 0x00, 0x00, 0x00, 0x04, 0x00, 0x0A, 0x01, 0xC8 };
            private static byte[] TransferEnd = new byte[10] { 0x4B, 0xAC, 0x00, 0x00, 0x00, 0x04, 0x00, 0x0D, 0x01, 0xC8 };

            /// <summary>
            /// Command 0x00F3 request; CheckReceiveData decodes its reply as program status, and
            /// SendFile polls it after the last chunk.
            /// </summary>
            private static byte[] GetProgramStatus = new byte[10] { 0x4B, 0xAC, 0x00, 0x00, 0x00, 0x04, 0x00, 0xF3, 0x01, 0xC8 };

            private const int Port = 8080;
            /// <summary>
            /// 30 * 1024 * 1000 = 30720000, the size of a full data frame: 30719988 data bytes plus
            /// 12 framing bytes.
            /// </summary>
            private const int MaxTransferSize = 30 * 1024 * 1000;
            /// <summary>
            /// These handles and curMsg are separate from FTClientCode's, so the two classes never
            /// signal each other; the same 0..299 index range applies.
            /// </summary>
            private static ManualResetEvent[] connectDone = new ManualResetEvent[300];
            private static ManualResetEvent[] sendDone = new ManualResetEvent[300];
            private static ManualResetEvent[] receiveDone = new ManualResetEvent[300];
            public static string curMsg = "";

            /// <summary>傳送資料至Socket</summary> 
            /// <param name="client">Socket Client Pointer</param>
            /// <param name="TransferData">Transfer bytes data</param> 
            /// <param name="index">Thread Index</param> 
            private static void DataSend(Socket client, byte[] TransferData, int index)
            {
                // Same as FTClientCode.DataSend, except that completion signals this class's
                // sendDone array; callers reset the event first for the same reason.
                StateObject state = new StateObject();
                state.workSocket = client;
                state.index = index;
                client.BeginSend(TransferData, 0, TransferData.Length, 0, new AsyncCallback(SendCallback), state);
            }

            /// <summary>傳送完畢callback function</summary> 
            /// <param name="ar">結果</param>
            private static void SendCallback(IAsyncResult ar)
            {
                // Sets sendDone only after EndSend succeeds; errors go to Util.Log with this
                // class's tag and are left to the caller's timeout.
                try
                {
                    StateObject state = (StateObject)ar.AsyncState;
                    Socket client = state.workSocket;
                    int index = state.index;

                    int bytesSent = client.EndSend(ar);

                    sendDone[index].Set();
                }
                catch (Exception e)
                {
                    Util.Log(string.Format("[FTClientCode958]: {0}", e.ToString()));
                }
            }

            /// <summary>接收來自Socket資料</summary> 
            /// <param name="client">Socket Client Pointer</param>
            /// <param name="index">Thread Index</param> 
            private static byte[] DataReceive(Socket client, int index)
            {
                // Posts one 256-byte receive and returns the buffer before it is filled; read it
                // only after receiveDone[index] has been set.
                StateObject state = new StateObject();
                state.workSocket = client;
                state.index = index;

                try
                {
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
                }
                catch (Exception ex)
                {
                    Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                }

                return state.buffer;
            }

            /// <summary>接收完畢callback function</summary> 
            /// <param name="ar">結果</param> 
            private static void ReceiveCallback(IAsyncResult ar)
            {
                try
                {
                    // Wakes the waiting caller once the single read completes, whatever its byte
                    // count.
                    StateObject state = (StateObject)ar.AsyncState;
                    Socket client = state.workSocket;
                    int index = state.index;

                    int bytesRead = client.EndReceive(ar);
                    receiveDone[index].Set();
                }
                catch (Exception e)
                {
                    Util.Log(string.Format("[FTClientCode958]: {0}", e.ToString()));
                }
            }

            /// <summary>檢查傳送功能</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            public static int CheckReceiveData(byte[] ClientSock)
            {
                // Same header and tail check as FTClientCode.CheckReceiveData, with the length
                // read from bytes 2–3 and the command from bytes 4–5, plus a 0x00F3 case for
                // program status. For 0x00F3 it returns -1 when byte 7 is 0xFF, byte 7 itself for
                // sub code 0x0A, 100 + byte 7 for sub code 0x0B, and 0 for 0x0C or any other sub
                // code.
                int result = 0;
                int PacketSize = (ClientSock[2] * 256) + ClientSock[3] + 3;
                if ((ClientSock[0] != 0x4B) || (ClientSock[1] != 0xAC) || (ClientSock[PacketSize] != 0xC8))
                {
                    return result;
                }

                // Passes the whole 256-byte buffer as hex, trailing zeros included, to Util.Log,
                // and only for frames that passed the header and tail check.
                Util.Log("CheckReceiveData: 0x" + BitConverter.ToString(ClientSock).Replace("-", string.Empty));
                
                switch (ClientSock[4] * 256 + ClientSock[5])
                {
                    case 0x0A: //Initial Transfer
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    case 0x0D: //Transfer Complete
                        if (ClientSock[6] != 0x00)
                        {
                            result = 1;
                        }
                        break;
                    case 0xE2: //Set Image Data
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    case 0xF1: //數據
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    case 0xF2: //結束暫存更新
                        if ((ClientSock[6] != 0x00) || (ClientSock[7] != 0x00))
                        {
                            result = 1;
                        }
                        break;
                    case 0xF3: //Program Status
                        // The 0xFF test comes first, so byte 7 = 0xFF means failure whatever byte
                        // 6 holds. Example: bytes 6–7 of 0x0B, 0x64 give 200, and 0x0A, 0x01 gives
                        // 1.
                        if (ClientSock[7] == 0xFF)      //Fail
                        {
                            result = -1;
                        }
                        else if (ClientSock[6] == 0x0A) //boot_resp_cmd_load_program_success
                        {
                            result = Convert.ToInt32(ClientSock[7]);
                        }
                        else if (ClientSock[6] == 0x0B) //boot_resp_cmd_load_program_now_percent
                        {
                            result = 100 + Convert.ToInt32(ClientSock[7]);
                        }
                        else if (ClientSock[6] == 0x0C) //boot_resp_cmd_load_program_timeout
                        {
                            result = 0;
                        }

                        break;
                }
                return result;
            }

            /// <summary>設置Image資訊到ATOP</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            /// <param name="BootloaderSize">Flash Offset</param>            
            /// <param name="IMGPath">Image File Path</param>
            /// <param name="Projector">Check Projector Object</param> 
            public static int SetIMGInfo(int BootloaderSize, string IMGPath, Socket ClientSock, ProjectorObject Projector)
            {
                // Builds the 17-byte 0x00E2 frame, with the same length and checksum packing as
                // FTClientCode.SetIMGInfo but moved two bytes later by the four-byte length field.
                // Layout: 0–1 header, 2–5 length 11, 6–7 command, 8–11 file length, 12–15
                // checksum, 16 tail. Returns -1 for an oversized file, -3 on a send timeout, -4 on
                // a reply timeout, and otherwise CheckReceiveData's result.
                int Offset = 0;

                byte[] SetIMG = new byte[17];
                Array.Clear(SetIMG, 0, 17);
                SetIMG[0] = 0x4B;                                  // Header
                SetIMG[1] = 0xAC;                                  // Header
                // The divisions split the constant 11 into four bytes: 11 / 0xFFFFFF, 11 / 0xFFFF
                // and 11 / 0x100 are all 0, which leaves 0x00 0x00 0x00 0x0B. The tail at index 16
                // is length + 5.
                SetIMG[2] = (byte)((0x0B) / 0xFFFFFF);             // Packet Length
                Offset = (0x0B) % 0xFFFFFF;
                SetIMG[3] = Convert.ToByte((Offset) / 0xFFFF);     // Packet Length
                Offset = Offset % 0x10000;
                SetIMG[4] = Convert.ToByte(Offset / 0x100);        // Packet Length
                SetIMG[5] = Convert.ToByte(Offset % 0x100);        // Packet Length
                SetIMG[6] = 0x00;                                  // Command
                SetIMG[7] = 0xE2;                                  // Command
                //Start Address
                System.IO.FileStream DataFile = System.IO.File.OpenRead(IMGPath);
                long FileLength = DataFile.Length;
                // Example: a 5000000-byte file is "4C4B40", packed as 0x00, 0x4C, 0x4B, 0x40.
                string TransferValue = FileLength.ToString("X");

                if ((TransferValue.Length > 0) && (TransferValue.Length < 9))
                {
                    switch (TransferValue.Length)
                    {
                        case 1:
                        case 2:
                            SetIMG[8] = 0x00;
                            SetIMG[9] = 0x00;
                            SetIMG[10] = 0x00;
                            SetIMG[11] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length), 16);
                            break;
                        case 3:
                        case 4:
                            SetIMG[8] = 0x00;
                            SetIMG[9] = 0x00;
                            SetIMG[10] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 2), 16);
                            SetIMG[11] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        case 5:
                        case 6:
                            SetIMG[8] = 0x00;
                            SetIMG[9] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 4), 16);
                            SetIMG[10] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[11] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        case 7:
                        case 8:
                            SetIMG[8] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 6), 16);
                            SetIMG[9] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 6, 2), 16);
                            SetIMG[10] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[11] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        default:
                            SetIMG[8] = 0x00;
                            SetIMG[9] = 0x00;
                            SetIMG[10] = 0x00;
                            SetIMG[11] = 0x00;
                            break;
                    }
                }
                else
                {
                    DataFile.Close();
                    return -1;
                }

                //CheckSum
                System.IO.BinaryReader br = new System.IO.BinaryReader(DataFile);
                int filesize = Convert.ToInt32(DataFile.Length);
                byte[] byts = br.ReadBytes(filesize);
                long CheckSum = 0;
                // Skips BootloaderSize * 1024 leading bytes before summing, as in
                // FTClientCode.SetIMGInfo; a file shorter than that gives a checksum of 0.
                for (long i = BootloaderSize * 0x400; i < byts.Length; i++)
                {
                    CheckSum = CheckSum + byts[i];
                }

                TransferValue = "";
                // With more than eight hex digits, only the low 32 bits of the sum are kept.
                TransferValue = CheckSum.ToString("X");
                if (TransferValue.Length > 0)
                {
                    switch (TransferValue.Length)
                    {
                        case 1:
                        case 2:
                            SetIMG[12] = 0x00;
                            SetIMG[13] = 0x00;
                            SetIMG[14] = 0x00;
                            SetIMG[15] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length), 16);
                            break;
                        case 3:
                        case 4:
                            SetIMG[12] = 0x00;
                            SetIMG[13] = 0x00;
                            SetIMG[14] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 2), 16);
                            SetIMG[15] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        case 5:
                        case 6:
                            SetIMG[12] = 0x00;
                            SetIMG[13] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 4), 16);
                            SetIMG[14] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[15] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        case 7:
                        case 8:
                            SetIMG[12] = Convert.ToByte(TransferValue.Substring(0, TransferValue.Length - 6), 16);
                            SetIMG[13] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 6, 2), 16);
                            SetIMG[14] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[15] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                        default:
                            SetIMG[12] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 8, 2), 16);
                            SetIMG[13] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 6, 2), 16);
                            SetIMG[14] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 4, 2), 16);
                            SetIMG[15] = Convert.ToByte(TransferValue.Substring(TransferValue.Length - 2, 2), 16);
                            break;
                    }
                }
                else
                {
                    br.Close();
                    DataFile.Close();
                    return -2;
                }
                br.Close();
                DataFile.Close();

                SetIMG[16] = 0xC8;                                 // Tail

                //傳送 0x00E2 封包
                curMsg = "Transfer flash data to Projector...";
                Util.Log(curMsg);

                // 300-second limits for both the send and the reply, as for the other setup
                // packets.
                sendDone[Projector.Index].Reset();
                DataSend(ClientSock, SetIMG, Projector.Index);
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -3;
                }

                //接收ACK
                receiveDone[Projector.Index].Reset();
                byte[] received = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -4;
                }

                return CheckReceiveData(received);
            }

            /// <summary> 進入燒錄模式 </summary>
            /// <param name="ClientSock">Socket Client</param>
            /// <param name="Projector">Check Projector Object</param>
            public static int FWUpgradeMode(Socket ClientSock, ProjectorObject Projector, int type)
            {
                // Sends one of the initial frames, chosen by type, and checks the reply. Type 0
                // sends InitialLANTransfer and type 1 sends InitialDLPTransfer; any other type
                // returns -1 before anything is sent, the same code as a send timeout. A reply
                // timeout returns -2.
                curMsg = "Ask Projector into download mode...";
                Util.Log(curMsg);
                sendDone[Projector.Index].Reset();
                switch (type)
                {
                    case 0:
                        DataSend(ClientSock, InitialLANTransfer, Projector.Index);
                        break;
                    case 1:
                        DataSend(ClientSock, InitialDLPTransfer, Projector.Index);
                        break;
                    default:
                        Util.Log("[FWUpgradeMode] Unknown Type");
                        return -1;
                }

                // Each wait here is 300 seconds, first for the send, then for the reply.
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    Util.Log("Send Fail");
                    return -1;
                }

                receiveDone[Projector.Index].Reset();
                byte[] received = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    Util.Log("Receive Fail");
                    return -2;
                }

                return CheckReceiveData(received);
            }

            /// <summary>檢查硬體燒錄狀態</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            /// <param name="Projector">Check Projector Object</param> 
            public static int CheckProgramStatus(Socket ClientSock, ProjectorObject Projector)
            {
                // Sends GetProgramStatus and returns CheckReceiveData's decoding of the reply,
                // with 20-second limits for both the send and the reply. -1 means either a send
                // timeout or a failure reply (byte 7 = 0xFF), and -2 a reply timeout; SendFile's
                // polling loop treats both the same way.
                sendDone[Projector.Index].Reset();
                DataSend(ClientSock, GetProgramStatus, Projector.Index);
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 20)))
                {
                    return -1;
                }

                receiveDone[Projector.Index].Reset();
                byte[] ReceiveBytes = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 20)))
                {
                    return -2;
                }

                // The raw buffer goes to Util.Log before decoding, so a reply that fails the
                // header check can still be inspected.
                Util.Log("CheckProgramStatus ReceiveBytes: 0x" + BitConverter.ToString(ReceiveBytes).Replace("-", string.Empty));

                return CheckReceiveData(ReceiveBytes);
            }

            /// <summary>檢查傳送ACK</summary> 
            /// <param name="ClientSock">Socket Client Pointer</param>
            /// <param name="Projector">Check Projector Object</param> 
            public static int TransferComplete(Socket ClientSock, ProjectorObject Projector)
            {
                // Sends TransferEnd after status polling ends. -1 and -2 are the send and reply
                // timeouts; otherwise it returns CheckReceiveData's result, where only byte 6 of
                // the 0x000D reply counts.
                sendDone[Projector.Index].Reset();
                DataSend(ClientSock, TransferEnd, Projector.Index);
                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -1;
                }

                receiveDone[Projector.Index].Reset();
                byte[] received = DataReceive(ClientSock, Projector.Index);
                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                {
                    return -2;
                }

                return CheckReceiveData(received);
            }

            /// <summary>獲取CRC值</summary> 
            /// <param name="ArrayData">data</param>
            /// <param name="Start">start index</param> 
            /// <param name="Length">length</param> 
            public static byte GetCheckSUM(byte[] ArrayData, int Start, int Length)
            {
                // Sum of Length bytes from Start, modulo 256, as in FTClientCode.GetCheckSUM; it
                // supplies the data checksum byte of each chunk.
                int crc = 0;
                for (int i = 0; i < Length; i++)
                {
                    crc = crc + ArrayData[Start + i];
                    crc = crc & 0xFF;
                }
                return Convert.ToByte(crc);
            }

            /// <summary>傳送檔案</summary> 
            /// <param name="fileName">file name</param>
            /// <param name="Projector">Check Projector Object</param>
            /// <param name="BootloaderSize">Bootloader Size</param> 
            public static void SendFile(string fileName, ProjectorObject Projector, int BootloaderSize, int type, CancellationToken token)
            {
                // Runs this class's update: connect, download mode for the given type, image
                // packet, chunked transfer, program-status polling, then completion. There is no
                // flash parameter step. Fresh handles for this index mean a stale signal from an
                // earlier run cannot satisfy the first waits.
                connectDone[Projector.Index] = new ManualResetEvent(false);
                sendDone[Projector.Index] = new ManualResetEvent(false);
                receiveDone[Projector.Index] = new ManualResetEvent(false);

                // The registration callback writes CANCELED when Cancel is called. The checks
                // below then throw OperationCanceledException, which the catch at the end turns
                // into ERROR_CONNECT.
                using (token.Register(() =>
                {
                    int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CANCELED);
                    Projector.Status = _status;
                    Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                }))
                {
                    try
                    {
                        // Checked before connecting, so an already cancelled token starts no
                        // network work.
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }

                        Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_START);
                        IPEndPoint remoteEP = new IPEndPoint(Projector.ipAddress, Port);
                        Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                        curMsg = "(FWUpdate) Connect to server ...";
                        connectDone[Projector.Index].Reset();
                        StateObject stateConnect = new FirmwareUpdateUtil.StateObject();
                        stateConnect.workSocket = client;
                        stateConnect.index = Projector.Index;
                        // A failed connect only reaches Util.Log in ConnectCallback, so it shows
                        // up here as the 10-second wait running out.
                        client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), stateConnect);
                        if (!connectDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 10)))
                        {
                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CONNECT);
                            Projector.Status = _status;
                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                            return;
                        }

                        string strPath = "";
                        // Same split as in FTClientCode.SendFile; strPath + fileName is the path
                        // with '/' separators.
                        fileName = fileName.Replace("\\", "/");
                        while (fileName.IndexOf("/") > -1)
                        {
                            strPath = strPath + fileName.Substring(0, fileName.IndexOf("/") + 1);
                            fileName = fileName.Substring(fileName.IndexOf("/") + 1);
                        }

                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }

                        Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_INITIAL);
                        // type is passed through unchanged; an unsupported value returns -1 and
                        // ends with ERROR_INITIAL, just like a send timeout.
                        int resCode = FWUpgradeMode(client, Projector, type);
                        if (resCode != 0)
                        {
                            curMsg = "Projector can't switch into download mode.";
                            Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_INITIAL);
                            Projector.Status = _status;
                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                            try
                            {
                                client.Shutdown(SocketShutdown.Both);
                                client.Close();
                                client = null;
                            }
                            catch (System.Exception ex)
                            {
                                Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                            }
                            return;
                        }
                        curMsg = "Projector reboot & into download mode...";
                        Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);

                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }

                        Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_SET_IMG_DATA);
                        // The image packet follows download mode directly; any nonzero result
                        // becomes IMG_SETTING.
                        resCode = SetIMGInfo(BootloaderSize, strPath + fileName, client, Projector);
                        if (resCode != 0)
                        {
                            curMsg = "Setting IMG data error!!";
                            Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_IMG_SETTING);
                            Projector.Status = _status;
                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                            try
                            {
                                client.Shutdown(SocketShutdown.Both);
                                client.Close();
                                client = null;
                            }
                            catch (System.Exception ex)
                            {
                                Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                            }
                            return;
                        }
                        curMsg = "Transfer IMG information to PRJ...";
                        Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);

                        Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_START_TRANSFER);

                        int FileReadCount = 0;
                        int PackageCount = 0;
                        int Retry = 0;
                        
                        // 30719988 data bytes per chunk plus 12 framing bytes make 30720000, the
                        // value of MaxTransferSize. Example: a 50000000-byte file needs 2 chunks,
                        // and the second one is 19280012 bytes.
                        PackageCount = GetFilePackageCount(strPath + fileName, 30719988);
                        FileReadCount = 0;
                        // This loop sets neither ProgressMaxValue nor ProgressValue; the polling
                        // below adds to whatever ProgressValue already holds.
                        for (FileReadCount = 0; FileReadCount < PackageCount; FileReadCount++)
                        {
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            curMsg = "File sending(" + Convert.ToString(FileReadCount + 1) + " / " + Convert.ToString(PackageCount) + ")...";

                            Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);
                            Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER);

                            Retry = 0;
                            resCode = 0;

                            byte[] FileReadBuffer = FileRead(strPath + fileName, FileReadCount, 30719988);                            
                            // Data frame: 0–1 header, 2–5 length (data + 6) big-endian, 6–7
                            // command 0x00F1, 8–9 chunk number counted from 1, 10 data checksum,
                            // data from index 11, and the tail at data length + 11. Example: a
                            // full chunk has length 30719994 = 0x01D4BFFA, written as 0x01, 0xD4,
                            // 0xBF, 0xFA.
                            byte[] FileBuffer = new byte[FileReadBuffer.Length + 12];
                            Array.Clear(FileBuffer, 0, FileReadBuffer.Length + 12);
                            FileReadBuffer.CopyTo(FileBuffer, 11);
                            FileBuffer[0] = 0x4B;                       // Header
                            FileBuffer[1] = 0xAC;                       // Header
                            uint value = Convert.ToUInt32(FileReadBuffer.Length + 6);
                            FileBuffer[2] = Convert.ToByte((value >> 24) & 0xFF);       // Packet Length
                            FileBuffer[3] = Convert.ToByte((value >> 16) & 0xFF);       // Packet Length
                            FileBuffer[4] = Convert.ToByte((value >> 8) & 0xFF);        // Packet Length
                            FileBuffer[5] = Convert.ToByte((value) & 0xFF);             // Packet Length

                            FileBuffer[6] = 0x00;                       // Command
                            FileBuffer[7] = 0xF1;                       // Command
                            
                            value = Convert.ToUInt32(FileReadCount + 1);
                            // Convert.ToByte throws for chunk numbers above 65535.
                            FileBuffer[8] = Convert.ToByte(value / 0x100);              // Offset
                            FileBuffer[9] = Convert.ToByte(value % 0x100);              // Offset
                            FileBuffer[10] = GetCheckSUM(FileReadBuffer, 0, FileReadBuffer.Length);
                            FileBuffer[FileReadBuffer.Length + 11] = 0xC8;              // Tail

                            // Up to three attempts per chunk on a rejecting reply. The limits here
                            // are 15 minutes for the send (TimeSpan(0,15,0)) and 5 minutes for the
                            // reply, and either timeout ends the transfer at once.
                            while (Retry < 3)
                            {
                                Retry = Retry + 1;
                                //傳送傳輸數據
                                sendDone[Projector.Index].Reset();
                                DataSend(client, FileBuffer, Projector.Index);
                                Util.Log("[File Transfer] Data just sending...");
                                if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 15, 0)))
                                {
                                    Util.Log(string.Format("Transfer Send Timeout {0}", Retry));
                                    int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER_TIMEOUT);
                                    Projector.Status = _status;
                                    Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                    try
                                    {
                                        client.Shutdown(SocketShutdown.Both);
                                        client.Close();
                                        client = null;
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                                    }
                                    return;
                                }
                                Util.Log("[File Transfer] Data has sended...");

                                receiveDone[Projector.Index].Reset();
                                byte[] received = DataReceive(client, Projector.Index);
                                if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 5, 0)))
                                {
                                    Util.Log(string.Format("Transfer Receive Timeout {0}", Retry));
                                    int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_RECEIVE_TIMEOUT);
                                    Projector.Status = _status;
                                    Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                    try
                                    {
                                        client.Shutdown(SocketShutdown.Both);
                                        client.Close();
                                        client = null;
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                                    }
                                    return;
                                }
                                // 0 accepts the chunk; 1 sends the same frame again with the same
                                // chunk number.
                                resCode = CheckReceiveData(received);
                                if (resCode == 0)
                                {
                                    break;
                                }
                            }

                            if (resCode != 0)
                            {
                                curMsg = "Data Transfer fail @ (" + Convert.ToString(FileReadCount + 1) + " / " + Convert.ToString(PackageCount) + ")...";
                                Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                                int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER);
                                Projector.Status = _status;
                                Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                try
                                {
                                    client.Shutdown(SocketShutdown.Both);
                                    client.Close();
                                    client = null;
                                }
                                catch (System.Exception ex)
                                {
                                    Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                                }
                                return;
                            }
                        }

                        // Waits five seconds after the last chunk before the first status request.
                        System.Threading.Thread.Sleep(5000);

                        int status;
                        int value_int = 0;
                        // Status values are added to the ProgressValue found here, so the reported
                        // progress is this base plus the latest decoded value, up to 200.
                        int allValue = Projector.ProgressValue;
                        int i = 0;
                        // Polls at most 600 times with 2-second sleeps in between, about 20
                        // minutes of sleeping in the worst case. Setting i to 600 on completion
                        // makes the check after the switch leave the loop without sleeping.
                        while (i < 600)
                        {
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            i++;
                            status = CheckProgramStatus(client, Projector);
                            // 101 sets progress to base + 100; 201 sets base + 200 and ends
                            // polling; -1 and -2 set ERROR_CONNECT and close the socket; any other
                            // value, such as 0 for sub code 0x0C or a byte value from sub code
                            // 0x0A, is added to the base as it is. Example: reply bytes 6–7 of
                            // 0x0B, 0x65 decode to 201.
                            switch (status)
                            {
                                case 101:
                                    value_int = 100;
                                    Util.Log(string.Format("Program Status: {0}%", value_int));
                                    Projector.ProgressValue = allValue + value_int;
                                    break;
                                case 201:
                                    i = 600;
                                    value_int = 200;
                                    Util.Log(string.Format("Program Status: {0}%", value_int));
                                    Projector.ProgressValue = allValue + value_int;
                                    break;
                                // break leaves only the switch, so polling continues with client
                                // set to null. The next CheckProgramStatus call then throws inside
                                // DataSend, and the outer catch reports ERROR_CONNECT and returns.
                                case -1:
                                    {
                                        try
                                        {
                                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CONNECT);
                                            Projector.Status = _status;
                                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                            client.Shutdown(SocketShutdown.Both);
                                            client.Close();
                                            client = null;
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                                        }
                                    }
                                    break;
                                case -2:
                                    {
                                        try
                                        {
                                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CONNECT);
                                            Projector.Status = _status;
                                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                                            client.Shutdown(SocketShutdown.Both);
                                            client.Close();
                                            client = null;
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                                        }
                                    }
                                    break;
                                default:
                                    value_int = status;
                                    Util.Log(string.Format("Program Status: {0}%", value_int));
                                    Projector.ProgressValue = allValue + value_int;
                                    break;
                            }

                            if (i == 600) break;
                            System.Threading.Thread.Sleep(2000);
                        }
                        

                        // Reached after completion (201) or after 600 polls without it; the
                        // completion handshake runs in both cases.
                        resCode = TransferComplete(client, Projector);
                        if (resCode != 0)
                        {
                            curMsg = "Projector Transfer fail @ Complete section.";
                            Util.Log("[" + Projector.DeviceName + "] " + curMsg);
                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_COMPLETE);
                            Projector.Status = _status;
                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                            try
                            {
                                client.Shutdown(SocketShutdown.Both);
                                client.Close();
                                client = null;
                            }
                            catch (System.Exception ex)
                            {
                                Util.Log(string.Format("[FTClientCode958]: {0}", ex.ToString()));
                            }
                            return;
                        }

                        // Success is recorded before the socket is closed; a failure while closing
                        // only reaches Util.Log.
                        curMsg = "Firmware Transfer success.";
                        Util.StatusLogAndLog("[" + Projector.DeviceName + "] " + curMsg);
                        Projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE);

                        try
                        {
                            client.Shutdown(SocketShutdown.Both);
                            client.Close();
                            client = null;
                        }
                        catch (System.Exception ex)
                        {
                            Util.Log(ex.ToString());
                            return;
                        }
                        return;
                    }
                    catch (System.Exception ex)
                    {
                        // Any exception, including OperationCanceledException from the checks,
                        // replaces the current status with ERROR_CONNECT, overwriting CANCELED
                        // from the registration callback as well.
                        Util.Log(ex.ToString());
                        {
                            int _status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CONNECT);
                            Projector.Status = _status;
                            Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", Projector.DeviceName, _status));
                        }

                        return;
                    }
                }
            }
  
            /// <summary>
            /// Completes the connect and signals connectDone[index]; on failure it only calls
            /// Util.Log, and SendFile's 10-second wait then runs out.
            /// </summary>
            private static void ConnectCallback(IAsyncResult ar)
            {
                try
                {
                    // Retrieve the socket from the state object.
                    StateObject state = (StateObject)ar.AsyncState;
                    Socket client = state.workSocket;
                    int index = state.index;

                    // Complete the connection.
                    client.EndConnect(ar);
                    connectDone[index].Set();

                    curMsg = "Connect to server success...";
                    Util.Log(curMsg);
                }
                catch (System.Exception ex)
                {
                    Util.Log(ex.ToString());
                }
            }

            /// <summary>檔案讀取</summary> 
            /// <param name="path">檔案路徑</param>
            /// <param name="packageSize">包大小</param> 
            private static int GetFilePackageCount(string path, long packageSize)
            {
                // Ceiling division of the file length by packageSize; an empty file gives 0
                // chunks, and the transfer loop is skipped.
                int count = 0;
                long flength = 0;

                using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
                {
                    flength = fs.Length;
                    if (flength % packageSize > 0)
                    {
                        count = Convert.ToInt32(flength / packageSize) + 1;
                    }
                    else
                    {
                        count = Convert.ToInt32(flength / packageSize);
                    }
                }
                return count;
            }

            /// <summary>檔案讀取</summary> 
            /// <param name="path">檔案路徑</param>
            /// <param name="index">讀取包編號</param> 
            /// <param name="size">讀取包大小</param> 
            private static byte[] FileRead(string path, int index, long size)
            {
                // Reads chunk index of size bytes, cut short to the remaining bytes for the last
                // chunk, and opens the file afresh on every call; a start beyond the end makes the
                // allocation throw.
                byte[] FileBuffer = null;
                long flength = 0;

                flength = (index * size) + size;
                using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
                {
                    if (flength > fs.Length)
                    {
                        FileBuffer = new byte[(fs.Length - (index * size))];
                    }
                    else
                    {
                        FileBuffer = new byte[size];
                    }

                    fs.Seek((index * size), System.IO.SeekOrigin.Begin);
                    fs.Read(FileBuffer, 0, FileBuffer.Length);
                }
                return FileBuffer;
            }
        }
    }
}
