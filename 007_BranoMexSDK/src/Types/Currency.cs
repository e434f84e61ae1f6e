/*
 * Its constructor always throws, so no Currency instance can be created.
 */
using System;
   
namespace BranoMex.SDK.Types
{
  public class Currency
  {
    public Currency()
    {
      throw new Exception("Currency Type is not supported on .NET");
    }
  }
}
