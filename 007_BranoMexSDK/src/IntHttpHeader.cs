/*
 * Exposes a string-to-string dictionary as an IHttpHeader, with only an internal constructor.
 */
namespace BranoMex.SDK
{
    using System;
    using System.Collections.Generic;

    public class IntHttpHeader : Dictionary<String, String>, IHttpHeader
    {
        internal IntHttpHeader()
        {
            
        }
    }
}
