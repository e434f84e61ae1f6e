/*
 * Defines an empty marker attribute that carries no data and declares no usage restrictions.
 */
using System;

namespace BranoMex.SDK.Server {
  public class ActivateOnStartupAttribute : Attribute {
  }
}
