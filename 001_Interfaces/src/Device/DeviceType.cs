namespace Interfaces.Device
{
    /// <summary>
    /// Kind of a device recorded in KIOSK_DEVICES (dev_type_id); also the prefix of a device's
    /// settings, such as BILL_ACCEPTOR + "ComPort".
    /// </summary>
    public enum DeviceType
    {
        BILL_ACCEPTOR,
        PRINTER,
        Validator,
        Pos,
        POS_Ingencio_IPP,
        PosVerifone,
        Monitor,
        Monitor2,
        NetEthernet,
        NetWiFi,
        Cpu,
        Motherboard,
        Memory,
        HardDisk,
        VideoCard,
        VideoCardScreenMain,
        VideoCardScreenReserved,
        OperationSystem,
        BarcodeReader,
        ETicketCardReader,
        NfcReader,
        CoinAcceptor,
        Dispenser
    }
}
