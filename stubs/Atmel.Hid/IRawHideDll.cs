// Stand-in for Atmel's RawHide USB HID DLL and the touch controller behind it.
using System;

namespace Atmel.Hid
{
    /// <summary>
    /// Five events have no method here that starts them, and RawHideDll declares them but never
    /// raises them.
    /// </summary>
    public interface IRawHideDll
    {
        event EventHandler<EventArgs> DeviceDetached;
        event EventHandler<EnableI2CCompletedEventArgs> EnableI2CCompleted;
        event EventHandler<EnableMessagesCompletedEventArgs> EnableMessagesCompleted;
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        event EventHandler<ReadMemoryCompletedEventArgs> ReadMemoryCompleted;
        event EventHandler<ScanForDeviceCompletedEventArgs> ScanForDeviceCompleted;
        event EventHandler<ScanForI2CAddressCompletedEventArgs> ScanForI2CAddressCompleted;
        event EventHandler<WritePacketCompletedEventArgs> WritePacketCompleted;
        event EventHandler<WriteMemoryCompletedEventArgs> WriteMemoryCompleted;
        event EventHandler<WriteResetCompletedEventArgs> WriteResetCompleted;

        void ScanForDevice(int deviceIndex);
        void ReadMemory(int address, int count);
        void WriteMemory(int address, byte[] data);
        void EnableMessages(int address, int size, bool option);
    }
}
