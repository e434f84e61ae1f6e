/*
 * Supplies the activator for MultiDbLoginService. CreateInstance always throws
 * ServerSetupException, so this service can never be activated directly.
 */
namespace BranoMex.DataAbstract.Server
{
  using System.Reflection;
	
	using BranoMex.SDK;
	using BranoMex.SDK.Server;

  using BranoMex.SDK.Exceptions;
	

	[BranoMex.SDK.ActivatorAttribute]
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	public class MultiDbLoginService_Activator : IServiceActivator{
	   public virtual IROService CreateInstance(){
	       throw new ServerSetupException("Cannot activate abstract entity MultiDbLoginService");
	   }
	}
}
