/*
 * Supplies the activator for BaseLoginService. Its CreateInstance never returns an instance and
 * always throws ServerSetupException, so any request to activate this service fails.
 */
namespace BranoMex.DataAbstract.Server
{
  using System.Reflection;
	
	using BranoMex.SDK;
  using BranoMex.SDK.Server;

  using BranoMex.SDK.Exceptions;
  using BranoMex.DataAbstract.Server.Resources;
	
	[BranoMex.SDK.ActivatorAttribute]
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	public class BaseLoginService_Activator : IServiceActivator{
	   public virtual IROService CreateInstance(){
	       throw new ServerSetupException("Cannot activate abstract entity BaseLoginService");
	   }
	}
}
