namespace Interfaces.Device
{
    /// <summary>
    /// Kind of a device recorded in KIOSK_DEVICES (dev_type_id); also the prefix of a device's
    /// settings, such as BILL_ACCEPTOR + "ComPort". The POS, under each of its names, is 12, the type
    /// under which the POS managers look it up (KioskDevices.DeviceType.Pos).
    /// </summary>
    public enum DeviceType
    {
        BILL_ACCEPTOR,
        PRINTER,
        Validator,
        Pos = 12,
        POS_Ingencio_IPP = Pos,
        PosVerifone = Pos,
        Monitor = 6,
        Monitor2,
        NetEthernet,
        NetWiFi,
        Cpu,
        Motherboard,
        Memory = 23,
        HardDisk = 13,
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
