/*
 * Runs a firmware update over a byte link. A background thread rebuilds framed replies from the
 * link's ring buffer, parses them as DfuMessage protobufs and raises a shared event. Caller-side
 * methods build frames, write them and wait on that event, with timeouts and retries.
 * Download_to_flash_buffer selects the target and skips the update when the device's current CRC
 * and size match the file. Otherwise it announces the pending image, sets up the flash-buffer and
 * target transfers, and sends slices as the device's reported offset advances; then
 * Upload_to_target starts the load and watches it. Threads share only the latest reply, the Error
 * flag and the event, so only one request may be outstanding at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Server.Events;
using System.Threading;
using System.Runtime.InteropServices;
using Google.Protobuf;



namespace Server
{
    /// <summary>
    /// Single programmer bound to one communication link at a time. Instance creates it; later
    /// calls only rebind the link.
    /// </summary>
    public class TalsaTec
    {
        
        #region  global objects, variables, definitions
        /// <summary>
        /// Guards the creation of the one instance in Instance.
        /// </summary>
        private static readonly object lockObj = new object();
        /// <summary>
        /// Volatile so that a thread doing the unlocked check in Instance sees a fully published
        /// instance.
        /// </summary>
        private volatile static TalsaTec instance;

        /// <summary>
        /// Byte position of the frame's start byte. The receiver writes it at data[0].
        /// </summary>
        public const int COM_PACKET_INDEX_START_BYTE = 0;
        public const int COM_PACKET_INDEX_MESSAGE_TYPE = 2;
        public const int COM_PACKET_INDEX_MESSAGE_ID = 3;
        public const int COM_PACKET_INDEX_INDICATION_1 = 4;
        public const int COM_PACKET_INDEX_INDICATION_2 = 5;

        public static int Receive_buffer_cyclic_index = 0;
        public static byte[] Incomming_buffer;

        /// <summary>
        /// Number of StartDfu attempts Start_dfu makes before it gives up.
        /// </summary>
        private const int MAX_CONNECTION_RETRY = 5;

        /// <summary>
        /// Size of the link's cyclic receive buffer. The handler wraps its read index with it, so
        /// index 1023 is followed by 0.
        /// </summary>
        public const int COM_INCOMING_BUFFER_BYTES_NUMBER_MAX = 1024;
        private const int COM_INCOMMING_BUFFER_BYTES_NUMBER_MAX = 28;


        /// <summary>
        /// Request reused across steps. The message types are oneof cases, so setting one case (for
        /// example GetFwInfo) replaces the case set by the previous step.
        /// </summary>
        private static DfuMessage Dfu_message;
        /// <summary>
        /// Holds only the most recent parsed reply, keyed by its oneof case. The handler thread
        /// replaces the whole dictionary for each valid frame.
        /// </summary>
        private static Dictionary<DfuMessage.MessageTypeOneofCase, DfuMessage> response_data;
        /// <summary>
        /// Last flash-buffer transfer status read by the download loop.
        /// </summary>
        private static FwTransferStatus fwXstatus;

        /// <summary>
        /// Parses incoming frames for the life of the process. The constructor starts it.
        /// </summary>
        private static Thread incoming_communication_buffer_handler_thread;
        /// <summary>
        /// Set by the handler after each valid reply. Every request method waits on it with a
        /// timeout.
        /// </summary>
        public static AutoResetEvent incoming_packet_auto_reset_event;
        /// <summary>
        /// Event that the link raises when bytes arrive in programmer mode. The same object is
        /// handed to every link the programmer is moved to.
        /// </summary>
        public AutoResetEvent Incoming_auto_reset_event;
        /// <summary>
        /// Scratch state passed by reference to the per-block CRC computation. It is reset at the
        /// start of a download and whenever a block check fails.
        /// </summary>
        private static List<int> crc_calc;
        private static int crc_place;
        private static uint crc_offset;
        /// <summary>
        /// Link that frames are written to and that incoming bytes are read from.
        /// </summary>
        public CommunicationType Communication_device;
        /// <summary>
        /// Sticky flag: the handler only ever sets it to true, when a reply carries an error
        /// response. Download_to_flash_buffer clears it at its start, so an error seen in any later
        /// step aborts that download.
        /// </summary>
        public bool Error;
        /// <summary>
        /// Write position of the link's ring buffer at handover. Reading starts here, so bytes
        /// already buffered are ignored.
        /// </summary>
        private int first_read_index;
        /// <summary>
        /// Tells the handler thread to restart from first_read_index and drop any partly built
        /// frame.
        /// </summary>
        private volatile bool link_changed;

        #endregion

        /// <summary>
        /// Native deflate compressor used for Monitor images. A return value of 0 is treated as
        /// success.
        /// </summary>
        [DllImport("miniz.dll", EntryPoint = "mz_compress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int mz_compress(byte[] comp, out long cmp_len, byte[] src, long src_len);

        /// <summary>
        /// Creates the shared events, binds the link and starts the frame handler. Instance is the
        /// expected caller.
        /// </summary>
        public TalsaTec(ref CommunicationType communication_device)
        {


            // Static event, so replies are always signalled on the same object whichever link is
            // in use.
            incoming_packet_auto_reset_event = new AutoResetEvent(false);

            // Creates a fresh wake-up event on the link and keeps the same object here. The
            // handler waits on this object, not on the link's property.
            communication_device.Incoming_byte_software_programmer_auto_reset_event = new AutoResetEvent(false);
            Incoming_auto_reset_event = communication_device.Incoming_byte_software_programmer_auto_reset_event;

            Communication_device = communication_device;
            // Captured before link_changed is set, so the handler reads a valid start index when
            // it sees the flag.
            first_read_index = communication_device.Receive_buffer_cyclic_index;
            link_changed = true;
            instance = this;
            // Started once its fields are set; a background thread, so it does not keep the
            // process alive.
            incoming_communication_buffer_handler_thread = new Thread(Incoming_communication_handler) { IsBackground = true };
            incoming_communication_buffer_handler_thread.Start();
        }

        /// <summary>
        /// Double-checked creation of the single instance. When an instance already exists, the
        /// call only moves it to the given link and returns it.
        /// </summary>
        public static TalsaTec Instance(ref CommunicationType communication_device)
        {
            if (instance == null)
            {
                lock (lockObj)
                {
                    // Checked again inside the lock because another thread may have created the
                    // instance between the first check and taking the lock.
                    if (instance == null)
                    {
                        instance = new TalsaTec(ref communication_device);
                    }
                }
            }
            else
            {
                // Existing instance: rebinds to the link passed in. No second handler thread is
                // started.
                instance.Set_Communication_Type(ref communication_device);
            }
            return instance;
        }

        /// <summary>
        /// Moves the programmer to another link: its programmer-mode bytes now wake the handler.
        /// </summary>
        public void Set_Communication_Type(ref CommunicationType communication_device)
        {
            // The index is written before the volatile flag. A handler that sees link_changed is
            // therefore guaranteed to read the new start index.
            first_read_index = communication_device.Receive_buffer_cyclic_index;
            link_changed = true;
            // Gives the new link the same event object the handler thread is already waiting on,
            // so the thread keeps running without being restarted.
            communication_device.Incoming_byte_software_programmer_auto_reset_event = Incoming_auto_reset_event;
            Communication_device = communication_device;
        }

        /// <summary>
        /// Endless loop that turns link bytes into frames. Each wake drains every byte up to the
        /// link's write index. Parser state persists between wakes, so a frame may arrive over
        /// several wakes. Frame layout: [0] start byte 170, [1..2] payload size, [3..5] id, whose
        /// last byte must be 50, then the payload, then one check byte.
        /// </summary>
        public void Incoming_communication_handler()
        {
            byte recived_byte = 0;
            int read_index = 0;
            // Frame assembly buffer. At most 505 bytes, so the largest payload that fits is 505 -
            // 7 = 498 bytes.
            byte[] data = new byte[505];
            byte _packet_stage = 0;
            int count = 0;
            int size = 0;
            int crc = 0;
            while (true)
            {
                // The loop keeps spinning without waiting while either reference is null.
                if (Communication_device != null && Incoming_auto_reset_event != null)
                {
                    Incoming_auto_reset_event.WaitOne();// auto reset event
                    // Bytes that were in the link's buffer when it was handed over (robot API
                    // traffic) are not DFU input.
                    if (link_changed)
                    {
                        link_changed = false;
                        read_index = first_read_index;
                        _packet_stage = 0;
                    }
                    // Consumes bytes up to the producer's current write index. Equal indexes mean
                    // the ring buffer holds no unread bytes.
                    while (Communication_device.Receive_buffer_cyclic_index != read_index)
                    {
                        recived_byte = Communication_device.Incomming_buffer[read_index];
                        read_index = (read_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                        switch (_packet_stage)
                        {
                            case 0:
                                // Any byte other than 170 is skipped while searching for the next
                                // frame start.
                                if (recived_byte == 170) // start byte
                                {
                                    // Each frame starts with a fresh buffer and counters, so a
                                    // dropped frame leaves no leftover bytes behind.
                                    data = new byte[505];
                                    count = 0;
                                    size = 0;
                                    crc = 0;
                                    data[COM_PACKET_INDEX_START_BYTE] = recived_byte;
                                    _packet_stage = 1;
                                    count++;
                                }
                                break;
                            case 1:
                                data[1] = recived_byte;
                                _packet_stage = 2;
                                count++;
                                // Provisional value only; case 2 overwrites it with the full
                                // two-byte size.
                                size = recived_byte;
                                break;
                            case 2:
                                _packet_stage = 3;
                                data[count]=recived_byte;
                                // Size is read from bytes 1 and 2 once both have arrived.
                                size = GlobalFunctions.Convert_byte_array_to_ushort_value(data, 1);
                                count++;
                                break;
                            case 3:
                                _packet_stage = 4;
                                data[count] = recived_byte;
                                count++;
                                break;
                            case 4:
                                _packet_stage = 5;
                                data[count] = recived_byte;
                                count++;
                                break;
                            case 5:
                                data[count] = recived_byte;
                                // Byte 5 must be 50, the last id byte. Otherwise the frame is
                                // dropped and the search restarts at the next byte, so this byte
                                // itself is not tested as a start byte.
                                if (recived_byte == 50)
                                {
                                    count++;
                                    _packet_stage = 6;
                                }
                                else
                                {
                                    _packet_stage = 0;
                                }
                                break;
                            case 6:
                                // Guards the 505-byte buffer. A frame whose declared size would
                                // overrun it is abandoned when count reaches 505.
                                if (count < 505)
                                {

                                    // Same seed that build_message_packet uses for outgoing
                                    // frames.
                                    crc = 50;
                                    data[count] = recived_byte;
                                    count++;
                                    // Frame completes after 6 header bytes, size payload bytes and
                                    // 1 check byte. Example: size 20 completes when count reaches
                                    // 27.
                                    if (count == size + 6 + 1)
                                    {
                                        _packet_stage = 0;
                                        count = 0;
                                        // Payload is bytes 6 to 6+size-1. The check byte sits at
                                        // data[size+6].
                                        List<byte> data_list = data.Skip(6).Take(size).ToList();

                                        
                                            // A frame whose check byte does not match is silently
                                            // dropped. The waiting request then times out and
                                            // retries.
                                            if (data[size + 6] == TalsaTecCrc.Encode(crc, data_list))
                                            {
                                                Analyze_incoming_communication_packet(data, data_list);
                                            }
                                        
                                        // Clears the link's general incoming-byte event once a
                                        // frame has been handled.
                                        Communication_device.Incoming_byte_auto_reset_event.Reset();
                                    }


                                }
                                else
                                {
                                    _packet_stage = 0;
                                    Communication_device.Incoming_byte_auto_reset_event.Reset();
                                }
                                break;
                            default:
                                _packet_stage = 0;
                                count = 0;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called on the handler thread for each frame that passes the check. Only the payload list
        /// is used: it is parsed, published as the latest reply, and then the waiting request is
        /// woken.
        /// </summary>
        public void Analyze_incoming_communication_packet(byte[] data,List<byte> parameters) {


            // A payload that is not a DfuMessage is dropped like a frame with a bad check.
            DfuMessage dfu_message;
            try
            {
                dfu_message = DfuMessage.Parser.ParseFrom(parameters.ToArray());
            }
            catch (InvalidProtocolBufferException)
            {
                return;
            }
            // Filled before it is published and Error set before the waiter is released, so the
            // caller never reads an empty answer or misses an error.
            response_data = new Dictionary<DfuMessage.MessageTypeOneofCase, DfuMessage> { { dfu_message.MessageTypeCase, dfu_message } };
            // Any reply whose Response is Error sets the sticky flag. Callers test it right after
            // their wait returns.
            if (dfu_message.Response != null && dfu_message.Response.Val == global::ResponseType.Error) Error = true;

            incoming_packet_auto_reset_event.Set();
        }


        /// <summary>
        /// Announces the start of an update. It sends StartDfu with Nop true up to
        /// MAX_CONNECTION_RETRY times, waiting 5 s each and pausing 500 ms between timeouts. It
        /// returns true on any reply, including an error reply, and false after 5 timeouts.
        /// </summary>
        public bool Start_dfu(string robot_ble_name=null)
        {
            Dfu_message = new DfuMessage();
            Dfu_message.StartDfu = new StartDfu();
            Dfu_message.StartDfu.Nop = true;

            for (int i = 0; i < MAX_CONNECTION_RETRY; i++)
            {
                Write_packet(build_message_packet(Dfu_message.ToByteArray()));
                if (incoming_packet_auto_reset_event.WaitOne(5000))
                {
                    return true;    
                }
                Thread.Sleep(500);
            }
            return false;

        }

        /// <summary>
        /// Sends StartDfu with Nop false once and waits up to 2 s. The outcome is not reported to
        /// the caller.
        /// </summary>
        public void Finish_dfu()
        {
            Dfu_message = new DfuMessage();
            Dfu_message.StartDfu = new StartDfu();
            Dfu_message.StartDfu.Nop = false;
            Write_packet(build_message_packet(Dfu_message.ToByteArray()));

            //dfu finish
            if (incoming_packet_auto_reset_event.WaitOne(2000))
            {
            }
            else
            {
                //dfu finish response timeout
            }
        }

        /// <summary>
        /// Per-target outcome of a download. Prepare_user_result_info turns it into text.
        /// </summary>
        public enum TalsaTecResultType
        {
            Success,
            Version_is_current,
            No_response,
            Crc_validation_error,
            Download_to_target_failed
        };

        


        /// <summary>
        /// Full update of one target. Every request step retries three times, pausing 300 ms after
        /// each timeout. An error reply returns Download_to_target_failed, and three timeouts
        /// return No_response. With force false, a device already holding an image of equal CRC and
        /// size returns Version_is_current without sending anything more. check_crc_per_block only
        /// affects STM32 images.
        /// </summary>
        public TalsaTecResultType Download_to_flash_buffer(Packer.Fw_file file,byte[] file_data,bool force=false,bool check_crc_per_block=false)
        {

            crc_calc = new List<int>();
            crc_place = 0;

            Boolean version_is_current = false;
            Error = false;

            Boolean command_success = false;

            // Sent as the starting CRC for offset 0. The per-block check later replaces it with a
            // computed value.
            uint crc_at_offset = uint.MaxValue;
            uint offset = 0;
            Dfu_message = new DfuMessage();
            Dfu_message.SetDfuTarget = new SetDfuTarget();
            // Selects which firmware the following requests refer to. An error reply aborts
            // immediately.
            Dfu_message.SetDfuTarget.WhichFw = (FwType)file.target;

            for (int i = 0; i < 3; i++)
            {
                Write_packet(build_message_packet(Dfu_message.ToByteArray()));
                if (incoming_packet_auto_reset_event.WaitOne(4000))
                {
                    if (Error) return TalsaTecResultType.Download_to_target_failed;
                    command_success = true;
                    break;
                }
                else
                {
                    Thread.Sleep(300);
                }
            }
            if (command_success)
            {

            }
            else return TalsaTecResultType.No_response;

            if(file.target == 3)Thread.Sleep(2000);//wait for controller initialize the monitor

            // Its result is not checked; the GetFwInfo step below still has to get a reply.
            Start_dfu();

            // Setting GetFwInfo replaces the StartDfu case left in Dfu_message by Start_dfu.
            Dfu_message.GetFwInfo = new GetFwInfo();
            Dfu_message.GetFwInfo.WhichFw = (FwType)file.target;
            Dfu_message.GetFwInfo.Type = InfoType.Current;

            command_success = false;
            for (int i = 0; i < 3; i++)
            {
                Write_packet(build_message_packet(Dfu_message.ToByteArray()));

                //get_fw_info
                if (incoming_packet_auto_reset_event.WaitOne(4000))
                {
                    if (Error) return TalsaTecResultType.Download_to_target_failed;
                    command_success = true;
                    break;
                }
                else
                {
                    //get_fw_info_timeout
                    Thread.Sleep(300);
                }
            }
            if (command_success)
            {

            }
            else return TalsaTecResultType.No_response;

            // The latest reply may be of another type. In that case version_is_current stays false
            // and the image is sent.
            if (response_data.ElementAt(0).Key == DfuMessage.MessageTypeOneofCase.FwInfo)
            {
                // Both CRC and size must match. Example: the same CRC with a different size still
                // sends the image.
                if (file.crc == response_data.ElementAt(0).Value.FwInfo.Crc && file.size == response_data.ElementAt(0).Value.FwInfo.Size)
                {
                    version_is_current = true;
                }
            }

            if (!version_is_current || force)
            {

                // Announces the new image as Pending, with its size, CRC and version numbers.
                Dfu_message = new DfuMessage();
                Dfu_message.SetFwInfo = new SetFwInfo();
                Dfu_message.SetFwInfo.Info = new FwInfo();
                Dfu_message.SetFwInfo.Type = InfoType.Pending;

                Dfu_message.SetFwInfo.Info.Target = (FwType)file.target;
                Dfu_message.SetFwInfo.Info.Size = (uint)file.size;
                Dfu_message.SetFwInfo.Info.Crc = file.crc;
                Dfu_message.SetFwInfo.Info.Major = (uint)file.major;
                Dfu_message.SetFwInfo.Info.Minor = (uint)file.minor;
                Dfu_message.SetFwInfo.Info.Patch = (uint)file.patch;

                command_success = false;

                for (int i = 0; i < 3; i++)
                {
                    Write_packet(build_message_packet(Dfu_message.ToByteArray()));

                        //set_fw_info

                        if (incoming_packet_auto_reset_event.WaitOne(2000))
                        {
                            if (Error) return TalsaTecResultType.Download_to_target_failed;
                            command_success = true;
                            break;
                        }
                        else
                        {
                            //set_fw_info_timeout
                            Thread.Sleep(300);
                        }
                }
                if (command_success)
                {

                }
                else return TalsaTecResultType.No_response;

                // Short gap between consecutive configuration requests.
                Thread.Sleep(100);
                //set_fw_xfer_status to fbuff
                Dfu_message.SetFwXstatus = new SetFwTransferStatus();
                Dfu_message.SetFwXstatus.Status = new FwTransferStatus();
                Dfu_message.SetFwXstatus.Status.BlockSize = 0;
                Dfu_message.SetFwXstatus.WhichFw = (FwType)file.target;
                // Configures the transfer into the flash buffer. It starts at offset 0 in
                // 4096-byte blocks at the file's fbuff_offset.
                Dfu_message.SetFwXstatus.Type = TransferType.Fbuff;
                Dfu_message.SetFwXstatus.Status.BlockSize = 4096;
                Dfu_message.SetFwXstatus.Status.StartAddr = (uint)file.fbuff_offset;
                Dfu_message.SetFwXstatus.Status.Offset = offset;
                Dfu_message.SetFwXstatus.Status.CrcAtOffset = crc_at_offset;

                command_success = false;

                for (int i = 0; i < 3; i++)
                {
                    Write_packet(build_message_packet(Dfu_message.ToByteArray()));

                        if (incoming_packet_auto_reset_event.WaitOne(2000))
                        {
                            if (Error) return TalsaTecResultType.Download_to_target_failed;
                            command_success = true;
                            break;
                        }
                        else
                        {
                            Thread.Sleep(300);
                        }
                }
                if (command_success)
                {

                }
                else return TalsaTecResultType.No_response;

                //set_fw_xfer_status to target

                Thread.Sleep(100);

                Dfu_message.SetFwXstatus = new SetFwTransferStatus();
                Dfu_message.SetFwXstatus.Status = new FwTransferStatus();
                Dfu_message.SetFwXstatus.WhichFw = (FwType)file.target;
                // Configures the later copy into the target itself at the file's target_offset.
                // This step waits up to 5 s per attempt.
                Dfu_message.SetFwXstatus.Type = TransferType.Target;
                Dfu_message.SetFwXstatus.Status.BlockSize = 4096;
                Dfu_message.SetFwXstatus.Status.StartAddr = (uint)file.target_offset;
                Dfu_message.SetFwXstatus.Status.Offset = offset;
                Dfu_message.SetFwXstatus.Status.CrcAtOffset = crc_at_offset;

                command_success = false;

                for (int i = 0; i < 3; i++)
                {
                    Write_packet(build_message_packet(Dfu_message.ToByteArray()));

                        if (incoming_packet_auto_reset_event.WaitOne(5000))
                        {
                            if (Error) return TalsaTecResultType.Download_to_target_failed;
                            command_success = true;
                            break;
                        }
                        else
                        {
                            Thread.Sleep(300);
                        }
                }
                if (command_success)
                {

                }
                else return TalsaTecResultType.No_response;

                // Polling loop. Each pass reads the device's flash-buffer offset and either sends
                // the next slice, rewinds after a CRC mismatch, or finishes once the offset
                // reaches the file size.
                bool completed = false;
                int count = 0;
                uint offsetold = 0;
                while (!completed)
                {
                    Dfu_message.GetFwXstatus = new GetFwTransferStatus();
                    Dfu_message.GetFwXstatus.WhichFw = (FwType)file.target;
                    Dfu_message.GetFwXstatus.Type = TransferType.Fbuff;
                    command_success = false;
                    for (int i = 0; i < 3; i++)
                    {
                        Write_packet(build_message_packet(Dfu_message.ToByteArray()));

                        // Only a FwXstatus reply counts. Any other reply type is treated as a
                        // timeout and retried.
                        if (incoming_packet_auto_reset_event.WaitOne(4000) && response_data.ElementAt(0).Key == DfuMessage.MessageTypeOneofCase.FwXstatus)
                        {
                            command_success = true;
                            break;
                        }
                        else
                        {
                            //no response form comm device
                            Thread.Sleep(300);
                        }
                    }

                    if (command_success)
                    {
                        fwXstatus = response_data.ElementAt(0).Value.FwXstatus;

                        // Stall detection: count grows for each poll that reports an unchanged
                        // offset. Since offsetold starts at 0, the first poll at offset 0 already
                        // counts 1; a fourth poll without progress (count 4) fails the download.
                        if (offsetold != fwXstatus.Offset)
                        {
                            offsetold = fwXstatus.Offset;
                            count = 0;
                        }
                        else count++;

                        if (count > 3)
                        {
                            return TalsaTecResultType.Download_to_target_failed;
                        }

                        {
                            if (fwXstatus.Offset < file.size)
                            {

                                // Progress as a percentage of the file size. Example: offset 2048
                                // of an 8192-byte file publishes 25.
                                double percent = (double)(fwXstatus.Offset * 100) / file.size;

                                Manager.Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.burn, percent, "Download burning file to "+((FwType)file.target).ToString()), false);

                                if (check_crc_per_block)
                                {
                                    TalsaTecCrc image_crc = new TalsaTecCrc(0x04C11DB7, 0xFFFFFFFF);
                                    // Covers everything the device reports as received so far,
                                    // starting at the file's start_addr inside file_data.
                                    byte[] sent_part =new byte [fwXstatus.Offset];
                                    Array.Copy(file_data, file.start_addr, sent_part, 0, fwXstatus.Offset);
                                    if (file.STM32 == 1) crc_at_offset = image_crc.Crc_compute(sent_part,ref crc_place,ref crc_calc, "stm32fast", "big");
                                }

                                // Only an STM32 image has a per-block CRC to compare.
                                if (crc_at_offset != fwXstatus.CrcAtOffset && check_crc_per_block && file.STM32 == 1)
                                {
                                    //if calced crc is not same as from device crc
                                    crc_place = 0;
                                    crc_calc = new List<int>();
                                    // Replaces the GetFwXstatus case, so the next pass of the loop
                                    // rebuilds the status query at the top.
                                    Dfu_message.SetFwXstatus = new SetFwTransferStatus();
                                    Dfu_message.SetFwXstatus.Status = new FwTransferStatus();
                                    Dfu_message.SetFwXstatus.Status.Offset = 0;
                                    // Rewind target: the offset is rounded down to a block
                                    // boundary and then moved back one more block, or set to 0
                                    // when less than one block has been received. Example:
                                    // BlockSize 4096 and Offset 10000 give 4096*2 - 4096 = 4096.
                                    if (fwXstatus.BlockSize > fwXstatus.Offset) Dfu_message.SetFwXstatus.Status.Offset = 0;
                                    else Dfu_message.SetFwXstatus.Status.Offset = fwXstatus.BlockSize * (fwXstatus.Offset / fwXstatus.BlockSize) - fwXstatus.BlockSize;
                                    Dfu_message.SetFwXstatus.WhichFw = (FwType)file.target;
                                    Dfu_message.SetFwXstatus.Type = TransferType.Fbuff;
                                    Dfu_message.SetFwXstatus.Status.StartAddr = (uint)file.fbuff_offset;
                                    // Starting CRC for the rewound transfer.
                                    Dfu_message.SetFwXstatus.Status.CrcAtOffset = uint.MaxValue;
                                    Dfu_message.SetFwXstatus.Status.BlockSize = fwXstatus.BlockSize;
                                    command_success = false;
                                    for (int i = 0; i < 3; i++)
                                    {
                                        Write_packet(build_message_packet(Dfu_message.ToByteArray()));
                                        if (incoming_packet_auto_reset_event.WaitOne(5000))
                                        {
                                            command_success = true;
                                            if (Error) return TalsaTecResultType.Download_to_target_failed;
                                            break;
                                        }
                                        else
                                        {
                                            Thread.Sleep(300);
                                        }
                                    }
                                    if (command_success)
                                    {

                                    }
                                    else return TalsaTecResultType.No_response;
                                    command_success = false;


                                    // The same rewind request is sent a second time and must also
                                    // be answered.
                                    for (int i = 0; i < 3; i++)
                                    {
                                        Write_packet(build_message_packet(Dfu_message.ToByteArray()));

                                        if (incoming_packet_auto_reset_event.WaitOne(4000))
                                        {
                                            if (Error) return TalsaTecResultType.Download_to_target_failed;
                                            command_success = true;
                                            break;
                                        }
                                        else
                                        {
                                            Thread.Sleep(300);
                                        }
                                    }
                                    if (command_success)
                                    {

                                    }
                                    else return TalsaTecResultType.No_response;
                                }
                                else {
                                    // Chunk size of one Data message.
                                    int data_length = 256;
                                    int application_ptr = (int)fwXstatus.Offset;
                                    // A Monitor slice is 32 blocks, since it is compressed before
                                    // sending. Other targets send one block per poll.
                                    int fbuff_size = (int)(file.target == (int)GlobalVariables.PackerFile.PackerTargetType.Monitor ? fwXstatus.BlockSize*32 : fwXstatus.BlockSize);
                                    // Bytes still to send, counted from the offset the device
                                    // reported.
                                    int final_size = file.size - (application_ptr);
                                    int file_part_size;
                                  

                                    // The last slice is shorter. Example: BlockSize 4096 with 300
                                    // bytes left sends 300.
                                    if (final_size > fbuff_size)
                                    {
                                        file_part_size = fbuff_size;
                                    }
                                    else
                                    {
                                        // end of transmission
                                        file_part_size = final_size;
                                    }
                                  
                                    int file_ptr = 0;
                                    // Room for data that does not compress (the deflate bound).
                                    long file_part_size_compressed = file_part_size + file_part_size / 10 + 128;

                                    // Output room for the compressed slice. Only Monitor slices
                                    // use it.
                                    byte[] file_part_compressed_buffer = new byte[file_part_size_compressed];
                                    byte[] file_part_buffer = new byte[file_part_size];

                                    if (file.target == (int)GlobalVariables.PackerFile.PackerTargetType.Monitor)
                                    {
                                        // Copies the raw slice starting at start_addr plus the
                                        // device offset.
                                        System.Buffer.BlockCopy(file_data, application_ptr+file.start_addr, file_part_buffer, 0, file_part_size);
                                        int result = mz_compress(file_part_compressed_buffer, out file_part_size_compressed, file_part_buffer, file_part_size);
                                        if (result!=0)
                                        {
                                            return TalsaTecResultType.Download_to_target_failed;
                                        }
                                        // From here on, sizes and indexes refer to the compressed
                                        // bytes. application_ptr restarts at 0 inside the
                                        // compressed buffer.
                                        file_part_size = (int)file_part_size_compressed;
                                        application_ptr = 0;
                                    }


                                    // Splits the slice into Data messages of at most data_length
                                    // bytes. Example: a 4096-byte slice goes out as 16 messages,
                                    // and a 300-byte slice as 256 + 44.
                                    while (file_ptr < file_part_size)
                                    {
                                        int data_part_length;
                                        if (file_part_size - file_ptr > data_length)
                                        {
                                            data_part_length = data_length;
                                        }
                                        else
                                        {
                                            data_part_length = file_part_size - file_ptr;
                                        }


                                        List<byte> file_raw_data = new List<byte>();
                                        if (file.target == (int)GlobalVariables.PackerFile.PackerTargetType.Monitor)
                                        {
                                            for (int i = application_ptr; i < application_ptr + data_part_length; i++)
                                            {
                                                file_raw_data.Add(file_part_compressed_buffer[i]);
                                            }
                                        }
                                        else
                                        {
                                            // Other targets read the raw image straight from
                                            // file_data at start_addr plus the running offset.
                                            for (int i = application_ptr + file.start_addr; i < data_part_length + application_ptr + file.start_addr; i++)
                                            {
                                                file_raw_data.Add(file_data[i]);
                                            }
                                        }

                                        {
                                            Dfu_message.Data = new Data();
                                            Dfu_message.Data.Data_ = ByteString.CopyFrom(file_raw_data.ToArray());

                                            // Monitor chunks carry the compressed length of their
                                            // whole slice, so the device can tell when the slice
                                            // is complete.
                                            if (file.target == (int)GlobalVariables.PackerFile.PackerTargetType.Monitor) Dfu_message.Data.TotalSize = file_part_size;

                                            command_success = false;
                                            // Three attempts of up to 5 s each, with no pause in
                                            // between. The Error flag is not checked at this step.
                                            for (int i = 0; i < 3; i++)
                                            {
                                                Write_packet(build_message_packet(Dfu_message.ToByteArray()));

                                                if (incoming_packet_auto_reset_event.WaitOne(5000))
                                                {
                                                    command_success = true;
                                                    break;
                                                }
                                            }
                                            if (!command_success) return TalsaTecResultType.No_response;
                                        }

                                        file_ptr += data_part_length;
                                        application_ptr += data_part_length;
                                    }
                                }

                            }
                            else
                            {

                                // The device's CRC over the whole received image must equal the
                                // file's CRC before the load into the target starts.
                                if (fwXstatus.CrcAtOffset == file.crc)
                                {
                                    TalsaTecResultType result = Upload_to_target(file);

                                    if (result == TalsaTecResultType.Success)
                                    {
                                        completed = true;
                                        return result;
                                    }
                                    else {
                                        return result;
                                    }
                                }
                                else
                                {
                                    return TalsaTecResultType.Download_to_target_failed;
                                }
                            }
                        }
                    }
                    else
                    {
                        // After three failed polls, an error reply fails the download. Otherwise
                        // the device is treated as silent.
                        if (response_data.ElementAt(0).Value.Response != null && response_data.ElementAt(0).Value.Response.Val == global::ResponseType.Error) return TalsaTecResultType.Download_to_target_failed;
                        return TalsaTecResultType.No_response;
                    }
                }
            }
            else
            {
                return TalsaTecResultType.Version_is_current;
            }
            // Reached only if the loop ends without returning.
            return TalsaTecResultType.Download_to_target_failed;

        }

        /// <summary>
        /// Second stage after the flash buffer holds the full image. It queries the pending info
        /// twice, asks the device to load it into the target, then polls the target transfer offset
        /// every 700 ms. It returns Success only when the final reported CRC equals the file's CRC.
        /// </summary>
        public TalsaTecResultType Upload_to_target(Packer.Fw_file file) {

            // Dfu_message still holds the last download request; setting GetFwInfo replaces it.
            Dfu_message.GetFwInfo = new GetFwInfo();
            Dfu_message.GetFwInfo.WhichFw = (FwType)file.target;
            Dfu_message.GetFwInfo.Type = InfoType.Pending;
            Write_packet(build_message_packet(Dfu_message.ToByteArray()));

            //get_fw_info waiting response
            if (incoming_packet_auto_reset_event.WaitOne(3000))
            {
                if (Error) return TalsaTecResultType.Download_to_target_failed;
            }
            else
            {
                return TalsaTecResultType.No_response;
            }

            Dfu_message.GetFwInfo = new GetFwInfo();
            Dfu_message.GetFwInfo.WhichFw = (FwType)file.target;
            Dfu_message.GetFwInfo.Type = InfoType.Pending;

            Write_packet(build_message_packet(Dfu_message.ToByteArray()));

            //get_fw_info waiting response           
            if (incoming_packet_auto_reset_event.WaitOne(3000))
            {
                if (Error) return TalsaTecResultType.Download_to_target_failed;
            }
            else
            {
                return TalsaTecResultType.No_response;
            }


            // A fresh message carrying only the load command for this target.
            Dfu_message = new DfuMessage();
            Dfu_message.LoadToTarget = new LoadToTarget();
            Dfu_message.LoadToTarget.WhichFw = (FwType)file.target;


            Write_packet(build_message_packet(Dfu_message.ToByteArray()));

            if (incoming_packet_auto_reset_event.WaitOne(3000))
            {
                if (Error) return TalsaTecResultType.Download_to_target_failed;
            }
            else
            {
                return TalsaTecResultType.No_response;
            }

            //status check
            int count = 0;
            // Stall detection as in the download loop, but more patient. The 11th poll without
            // offset progress (count above 10) fails before sending.
            uint offsetold = 0;
            int offset = 0;
            while (offset < file.size)
            {
                if (offsetold != offset)
                {
                    offsetold = (uint)offset;
                    count = 0;
                }
                else count++;
                if(count>10)
                {
                    return TalsaTecResultType.Download_to_target_failed;
                }


                // Uses a double conversion before multiplying. Example: offset 512 of 2048
                // publishes 25.
                double percent = (Convert.ToDouble(offset) * 100) / file.size;
                Manager.Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.burn, percent, "Upload burning file to " + ((FwType)file.target).ToString()), false);

                Dfu_message.GetFwXstatus = new GetFwTransferStatus();
                Dfu_message.GetFwXstatus.WhichFw = (FwType)file.target;
                Dfu_message.GetFwXstatus.Type = TransferType.Target;

                Write_packet(build_message_packet(Dfu_message.ToByteArray()));

                // A timeout or a reply of any other type ends the upload with No_response. There
                // is no retry here.
                if (incoming_packet_auto_reset_event.WaitOne(3000) && response_data.ElementAt(0).Key == DfuMessage.MessageTypeOneofCase.FwXstatus)
                {
                    offset = (int)response_data.ElementAt(0).Value.FwXstatus.Offset;
                }
                else
                {
                    return TalsaTecResultType.No_response;
                }

                // Pause between status polls, skipped once the offset reaches the size.
                if (offset < file.size) System.Threading.Thread.Sleep(700);

            }
            if (offset >= file.size)
            {
                // Decided by the CRC in the last status reply, which covers the whole image.
                if(response_data.ElementAt(0).Value.FwXstatus.CrcAtOffset == file.crc)
                {
                    return TalsaTecResultType.Success;
                }
                else
                {
                    return TalsaTecResultType.Crc_validation_error;
                }
            }
            else
            {
                return TalsaTecResultType.Crc_validation_error;
            }

        }

       
        /// <summary>
        /// Frames a serialized DfuMessage: start byte 170, two size bytes, three id bytes, the
        /// payload, then the low byte of the check. Example: a 20-byte payload gives a 27-byte
        /// frame, matching what the receiver accepts.
        /// </summary>
        public static byte[] build_message_packet(byte[] packet_data)
        {
            #region OMA_DM CMD
            // Seeded with 50, the same seed the receiver uses for its check.
            int crc = TalsaTecCrc.Encode(50, packet_data.ToList());
            byte[] size = GlobalFunctions.Convert_short_value_to_byte_array((short)packet_data.Count());
            byte[] id = Get_id((int)DeviceCommunicationPackages.ThreeByte);
            List<byte> packet = new List<byte>();

            packet.Add(170);
            packet.Add(size[0]);
            packet.Add(size[1]);
            packet.Add(id[0]);
            packet.Add(id[1]);
            packet.Add(id[2]);
            foreach (byte data_byte in packet_data)
            {
                packet.Add(data_byte);
            }
            packet.Add((byte)crc);
            return packet.ToArray();
            #endregion
        }



        /// <summary>
        /// Builds the id bytes in big-endian order from the value 50. Example: id_length 3 writes
        /// 50&gt;&gt;16, 50&gt;&gt;8 and 50, giving 0, 0, 50. Its last byte is what the receiver
        /// requires at frame byte 5.
        /// </summary>
        public static byte[] Get_id(int id_length)
        {
            byte[] protocol_boot_loader_id = new byte[(int)DeviceCommunicationPackages.ThreeByte];
            int bits = 0;
            for (int byte_index = 0; byte_index < id_length; byte_index++)
            {
                bits = 8 * (id_length - byte_index - 1);
                protocol_boot_loader_id[byte_index] = ((byte)((50 >> bits) & 0xFF));
            }
            return protocol_boot_loader_id;
        }

        /// <summary>
        /// Every request goes through here.
        /// </summary>
        public void Write_packet(byte[] packet)
        {
            // Cleared before the write, so a signal left over from an earlier reply cannot satisfy
            // the wait that follows this send.
            incoming_packet_auto_reset_event.Reset();
            if (Manager.Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.Ble)
            {
                // Over BLE the frame is written in pieces of at most 180 bytes, 5 ms apart.
                // Example: a 400-byte frame goes out as 180, 180 and 40.
                int ble_packet_size = 180;
                for (int packet_offset = 0; packet_offset < packet.Length; packet_offset += ble_packet_size)
                {
                    Communication_device.Write(packet, packet_offset, (packet.Length - packet_offset) > ble_packet_size ? ble_packet_size : (packet.Length - packet_offset));
                    Thread.Sleep(5);
                }
            }
            else
            {
                Communication_device.Write(packet, 0, packet.Length);
            }
        }

        /// <summary>
        /// Builds the text shown to the user, one line per target, each preceded by a newline. An
        /// empty dictionary gives an empty string. A target outside the four listed gets no label,
        /// only its outcome.
        /// </summary>
        public String Prepare_user_result_info(Dictionary<GlobalVariables.PackerFile.PackerTargetType, TalsaTecResultType> result_from_talsatec)
        {
            String result_string = String.Empty;
            foreach (KeyValuePair<GlobalVariables.PackerFile.PackerTargetType, TalsaTecResultType> entry in result_from_talsatec)
            {
                result_string += Environment.NewLine;
                switch (entry.Key)
                {
                    case GlobalVariables.PackerFile.PackerTargetType.Controller:
                        result_string += "Controller : ";
                        break;
                    case GlobalVariables.PackerFile.PackerTargetType.Monitor:
                        result_string += "Monitor : ";
                        break;
                    case GlobalVariables.PackerFile.PackerTargetType.UI_loader:
                        result_string += "Ui loader : ";
                        break;
                    case GlobalVariables.PackerFile.PackerTargetType.UI_app:
                        result_string += "Ui app : ";
                        break;
                }

                switch (entry.Value)
                {
                    case TalsaTecResultType.Success:
                        result_string += "upgarde success";
                        break;
                    case TalsaTecResultType.No_response:
                        result_string += "no response from robot";
                        break;
                    case TalsaTecResultType.Download_to_target_failed:
                        result_string += "download to target failed";
                        break;
                    case TalsaTecResultType.Version_is_current:
                        result_string += "Allready updated";
                        break;
                    case TalsaTecResultType.Crc_validation_error:
                        result_string += "Crc validation error";
                        break;
                }
            }
            return result_string;
        }
    }
}
