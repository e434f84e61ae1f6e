/*
 * Lets an implementer supply its collection of Rodls through GetRodls.
 */
using System.Collections;

namespace BranoMex.SDK.Server.Extensibility
{
public interface IRodlProvider
{
    ICollection GetRodls();
}
}
