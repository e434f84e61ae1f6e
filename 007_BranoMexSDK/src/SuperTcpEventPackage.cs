/*
 * An outgoing package that also carries a settable time value.
 */
using System;

namespace BranoMex.SDK
{
    public class SuperTcpEventPackage : SuperTcpOutgoingPackage
    {
        public DateTime Time { get; set; }
    }
}
