// Stand-in for Atmel's RawHide USB HID DLL and the touch controller behind it.
// The controller is a 64 KiB memory loaded from the image file named by the
// ATMEL_HID_IMAGE environment variable; a backup writes it back to that file.
using System;
using System.IO;

namespace Atmel.Hid
{
    /// <summary>
    /// Emulates the controller in memory: ScanForDevice loads the image, ReadMemory and WriteMemory
    /// copy bytes, and each successful write then runs any backup or calibrate command left in T6.
    /// Every event is raised synchronously, on the caller's thread, before the call returns.
    /// </summary>
    public class RawHideDll : IRawHideDll
    {
        // 16-bit address space of the controller
        private const int memorySize = 0x10000;

        // information block: number of objects, then the object table
        private const int objectCountAddr = 6;
        private const int objectTableAddr = 7;
        private const int objectEntrySize = 6;

        // command processor T6 and the commands it runs
        private const int commandProcessorType = 6;
        private const int backupOffset = 1;
        private const int calibrateOffset = 2;
        private const byte backupCmd = 0x55;
        private const byte statusDone = 0x00;

        private byte[] memory;
        private string imagePath;

        public event EventHandler<EventArgs> DeviceDetached;
        public event EventHandler<EnableI2CCompletedEventArgs> EnableI2CCompleted;
        public event EventHandler<EnableMessagesCompletedEventArgs> EnableMessagesCompleted;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<ReadMemoryCompletedEventArgs> ReadMemoryCompleted;
        public event EventHandler<ScanForDeviceCompletedEventArgs> ScanForDeviceCompleted;
        public event EventHandler<ScanForI2CAddressCompletedEventArgs> ScanForI2CAddressCompleted;
        public event EventHandler<WritePacketCompletedEventArgs> WritePacketCompleted;
        public event EventHandler<WriteMemoryCompletedEventArgs> WriteMemoryCompleted;
        public event EventHandler<WriteResetCompletedEventArgs> WriteResetCompleted;

        public void ScanForDevice(int deviceIndex)
        {
            DeviceScanResultType result = DeviceScanResultType.NoDeviceFound;
            imagePath = Environment.GetEnvironmentVariable("ATMEL_HID_IMAGE");
            if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
            {
                byte[] image = File.ReadAllBytes(imagePath);
                memory = new byte[memorySize];
                Array.Copy(image, memory, Math.Min(image.Length, memorySize));
                result = DeviceScanResultType.DeviceFound;
            }

            ScanForDeviceCompleted?.Invoke(this, new ScanForDeviceCompletedEventArgs(result));
        }

        public void ReadMemory(int address, int count)
        {
            byte[] data = null;
            if (InMemory(address, count))
            {
                data = new byte[count];
                Array.Copy(memory, address, data, 0, count);
            }

            ReadMemoryCompleted?.Invoke(this, new ReadMemoryCompletedEventArgs(data));
        }

        public void WriteMemory(int address, byte[] data)
        {
            bool succeeded = InMemory(address, data.Length);
            if (succeeded)
            {
                Array.Copy(data, 0, memory, address, data.Length);
            }

            WriteMemoryCompleted?.Invoke(this, new WriteMemoryCompletedEventArgs(succeeded));

            if (succeeded)
            {
                RunCommands();
            }
        }

        /// <summary>
        /// The address, size and option are ignored, so success is reported without anything being
        /// enabled; MessageReceived fires only from RunCommands.
        /// </summary>
        public void EnableMessages(int address, int size, bool option)
        {
            EnableMessagesCompleted?.Invoke(this, new EnableMessagesCompletedEventArgs(true));
        }

        private bool InMemory(int address, int count)
        {
            return memory != null && address >= 0 && count >= 0 && address + count <= memorySize;
        }

        // runs a backup or calibrate command left in T6, then reports it done
        private void RunCommands()
        {
            int t6Address;
            byte t6ReportID;
            if (!FindCommandProcessor(out t6Address, out t6ReportID))
            {
                return;
            }

            if (memory[t6Address + backupOffset] == backupCmd)
            {
                memory[t6Address + backupOffset] = 0;
                File.WriteAllBytes(imagePath, memory);
                MessageReceived?.Invoke(this, new MessageReceivedEventArgs(new byte[] { t6ReportID, statusDone }));
            }

            if (memory[t6Address + calibrateOffset] != 0)
            {
                memory[t6Address + calibrateOffset] = 0;
                MessageReceived?.Invoke(this, new MessageReceivedEventArgs(new byte[] { t6ReportID, statusDone }));
            }
        }

        // walks the object table for T6's address and its first report ID
        private bool FindCommandProcessor(out int address, out byte reportID)
        {
            int tableEnd = objectTableAddr + memory[objectCountAddr] * objectEntrySize;
            reportID = 1;
            for (int entry = objectTableAddr; entry < tableEnd; entry += objectEntrySize)
            {
                if (memory[entry] == commandProcessorType)
                {
                    address = memory[entry + 1] | (memory[entry + 2] << 8);
                    return true;
                }

                // instances x report IDs per instance
                reportID += (byte)((memory[entry + 4] + 1) * memory[entry + 5]);
            }

            address = 0;
            return false;
        }
    }
}
