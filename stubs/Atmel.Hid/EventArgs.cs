// Stand-in for Atmel's RawHide USB HID DLL and the touch controller behind it.
using System;
using System.ComponentModel;

namespace Atmel.Hid
{
    /// <summary>
    /// Completion arguments carry only a result: Cancelled is always false and UserState null, and
    /// only the I2C, packet and reset arguments carry an Error.
    /// </summary>
    public enum DeviceScanResultType
    {
        NoDeviceFound = 0,
        DeviceFound
    }

    public class ScanForDeviceCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ScanForDeviceCompletedEventArgs(DeviceScanResultType result) : base(null, false, null)
        {
            DeviceScanResult = result;
        }

        public DeviceScanResultType DeviceScanResult { get; }
    }

    public class ReadMemoryCompletedEventArgs : AsyncCompletedEventArgs
    {
        private byte[] data;

        // null data: the range could not be read
        public ReadMemoryCompletedEventArgs(byte[] data) : base(null, false, null)
        {
            this.data = data;
        }

        public bool OperationSucceeded
        {
            get { return data != null; }
        }

        public byte[] GetData()
        {
            return data;
        }
    }

    public class WriteMemoryCompletedEventArgs : AsyncCompletedEventArgs
    {
        public WriteMemoryCompletedEventArgs(bool succeeded) : base(null, false, null)
        {
            OperationSucceeded = succeeded;
        }

        public bool OperationSucceeded { get; }
    }

    public class EnableMessagesCompletedEventArgs : AsyncCompletedEventArgs
    {
        public EnableMessagesCompletedEventArgs(bool succeeded) : base(null, false, null)
        {
            OperationSucceeded = succeeded;
        }

        public bool OperationSucceeded { get; }
    }

    public class EnableI2CCompletedEventArgs : AsyncCompletedEventArgs
    {
        public EnableI2CCompletedEventArgs(Exception error) : base(error, false, null)
        {
        }
    }

    public class ScanForI2CAddressCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ScanForI2CAddressCompletedEventArgs(Exception error) : base(error, false, null)
        {
        }
    }

    public class WritePacketCompletedEventArgs : AsyncCompletedEventArgs
    {
        public WritePacketCompletedEventArgs(Exception error) : base(error, false, null)
        {
        }
    }

    public class WriteResetCompletedEventArgs : AsyncCompletedEventArgs
    {
        public WriteResetCompletedEventArgs(Exception error) : base(error, false, null)
        {
        }
    }

    // a message read from the controller's message processor T5
    public class MessageReceivedEventArgs : EventArgs
    {
        private byte[] data;

        public MessageReceivedEventArgs(byte[] data)
        {
            this.data = data;
        }

        public byte[] GetData()
        {
            return data;
        }
    }
}
