/*
 * Supplies the activator for SimpleLoginService. CreateInstance always throws
 * ServerSetupException, so the service cannot be instantiated through this activator.
 */
namespace BranoMex.DataAbstract.Server
{
  using System.Reflection;
	
	using BranoMex.SDK;
	using BranoMex.SDK.Server;
	using BranoMex.SDK.Types;

  using BranoMex.SDK.Exceptions;
	
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	[BranoMex.SDK.ActivatorAttribute]
	public class SimpleLoginService_Activator : BranoMex.SDK.Server.IServiceActivator{
	   public virtual BranoMex.SDK.IROService CreateInstance(){
	       throw new BranoMex.SDK.Exceptions.ServerSetupException("Cannot activate abstract entity SimpleLoginService");
	   }	  
	}
}
