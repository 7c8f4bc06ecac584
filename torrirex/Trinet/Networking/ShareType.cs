/*
 * Share type values; Disk is zero, and the high Special bit can be OR-ed onto any of the four base
 * kinds.
 */
using System;


namespace Trinet.Networking {
    [Flags]
    //Sharetype: http://msdn2.microsoft.com/en-gb/library/cc231549.aspx
    public enum ShareType {
        Disk = 0x00000000,
        Printer = 0x00000001,
        Device = 0x00000002,
        IPC = 0x00000003,
        Special = unchecked((int)0x80000000),
    }
}
