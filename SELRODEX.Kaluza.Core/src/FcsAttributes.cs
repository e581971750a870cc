/*
 * Flags recording which keywords and segments an FCS file holds; each member is a distinct power
 * of two, so several combine with | and each is tested with &.
 */
using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Keywords and segments found in an FCS file.
    /// </summary>
    [Flags]
    public enum FcsAttributes
    {
        HasProtocol = 0x1,
        HasAutofluorescence = 0x2,
        HasDfcSpillover = 0x4,
        HasBdSpillover = 0x8,
        HasCompSpillover = 0x10,
        HasFcsSpillover = 0x20,
        HasCytCrsPrototype = 0x40,
        HasAcquisitionProtocolOffset = 0x80,
        HasXlVerKeyword = 0x100,
        HasTestFileKeyword = 0x200,
        HasTestFileAtKeyword = 0x400,
        HasSysSummit = 0x800
    }
}
