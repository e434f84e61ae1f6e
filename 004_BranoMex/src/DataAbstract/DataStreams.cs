#define _COMPRESSSTREAMS

using System;
using BranoMex.DataAbstract.Linq;
using BranoMex.DataAbstract.Xml;
using System.Xml.Serialization;
using BranoMex.DataAbstract.Json;
using System.Runtime.Serialization.Formatters.Binary;
using BranoMex.SDK;
using BranoMex.SDK.Types;

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

#if !SILVERLIGHT && !MOBILE && !COMPACTFRAMEWORK && !NETCOREAPP
using BranoMex.Forms;
#endif

namespace BranoMex.DataAbstract
{
    public enum StreamElementType {
        Dataset,
        Delta,
    }

    public enum StreamType {
        Binary,
        String,
        SimpleData,
    }

	public enum StreamerInitialization { 
		None, 
		Read, 
		ReadFromBeginning,
		Write
	}
}
