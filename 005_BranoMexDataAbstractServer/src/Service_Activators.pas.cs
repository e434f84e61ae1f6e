/*
 * Supplies the activator for DataAbstractService. CreateInstance always throws
 * ServerSetupException, so the service can never be instantiated through this activator.
 */
namespace BranoMex.DataAbstract.Server
{
	using BranoMex.SDK;
	using BranoMex.SDK.Server;
	using BranoMex.SDK.Types;
  using System.Reflection;
  using BranoMex.SDK.Exceptions;
	
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	[BranoMex.SDK.ActivatorAttribute]
	public class DataAbstractService_Activator : BranoMex.SDK.Server.IServiceActivator{
	   public virtual BranoMex.SDK.IROService CreateInstance(){
	       throw new BranoMex.SDK.Exceptions.ServerSetupException("Cannot activate abstract entity DataAbstractService");
	   }	  
	}

}
