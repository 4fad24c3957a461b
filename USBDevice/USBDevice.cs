using System;

namespace USBDevice
{
    /// <summary>
    /// Codes of the device's replies that Read_Protocol decodes. A reply echoes the request's
    /// header and command bytes, so these equal DalnoLix.CommandHeader.TP_Command and the
    /// request codes of DalnoLix.TPCommandCode.
    /// </summary>
    public enum CDC_DATA : byte
    {
        CDC_INIT = 0xA3,
    }

    public enum CDC_INIT : byte
    {
        GET_RX_TX_MUX = 0x20,
        GET_SPECIAL_DATA = 0x25,
        GET_PTL_VER = 0x42,
        GET_FW_VER = 0x43,
        CHECK_BUSY = 0x80,
        GET_MC_PW = 0xFA,
    }

    /// <summary>
    /// Bit masks of the special-data reply.
    /// </summary>
    public enum SPECIAL_DATA : byte
    {
        AUTO_TUNING = 0x80,
        SELF_TUNING = 0x08,
    }
}
