/*
 * Authentication kinds, each 0xff with one bit cleared, for example Face 0xf7 clears bit 3.
 */
using System;

namespace Minolin.Talrilia.Face.IPC
{
    [Flags]
    public enum AuthenticationType : byte
    {
        Unknown = 0xff,
        Password = 0xfe,
        Card = 0xfd,
        Fingerprint = 0xfb,
        Face = 0xf7,
        Iris = 0xef,
    }
}
