/*
 * Empty abstract class kept only so older generated service invoker code still compiles.
 */
using System;

namespace BranoMex.SDK.Server
{
    [Obsolete("Please regenerate the service invoker files from RODL")]
	public abstract class Invoker
    {

    }
}
