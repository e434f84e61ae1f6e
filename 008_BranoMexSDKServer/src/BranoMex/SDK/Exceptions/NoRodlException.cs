/*
 * Exception reporting a missing RODL resource, naming the assembly when one is given, else the
 * application.
 */
using System;
using System.Reflection;

namespace BranoMex.SDK.Exceptions {
  public class NoRodlException : Exception {
    public NoRodlException(Assembly aAssembly) : 
      base(aAssembly != null ? String.Format("Assembly {0} does not contain a RODL resource.", aAssembly.ToString()) : "Application does not contain a RODL resource.") {
        
    }
  }
}
