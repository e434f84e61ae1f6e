/*
 * Dispatches BaseLoginService calls. Each invoker reads the named arguments from the request,
 * casts the instance to IBaseLoginService and calls the method. It then reuses the same IMessage
 * as the response, so reading must finish before InitializeResponseMessage, and FinalizeMessage
 * follows the last write.
 */
namespace BranoMex.DataAbstract.Server
{
  using System.Reflection;
	
	using BranoMex.SDK;
  using BranoMex.SDK.Server;
  using BranoMex.DataAbstract.Server.Resources;

  [Obfuscation(Exclude = true)]
  [InvokerAttribute]
  public class BaseLoginService_Invoker	{
    public static void Invoke_LoginEx(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      string _aLoginString;
      bool _Result;

      _aLoginString = __Message.ReadUtf8String ("aLoginString");

      _Result = ((IBaseLoginService) __Instance).LoginEx (_aLoginString);

      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "BaseLoginService", "LoginExResponse");

      __Message.WriteBoolean("Result", _Result);
			__Message.FinalizeMessage();

			// roDefault lets the reply that carries the boolean Result go back to the caller;
			// LoginEx needs no disposer because it handles only a string and a bool.
			__oResponseOptions = ResponseOptions.roDefault;
    }

    public static void Invoke_Logout(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      ((IBaseLoginService) __Instance).Logout();

      __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "BaseLoginService", "LogoutResponse");

      __Message.FinalizeMessage();


      // Logout sends an empty reply once its response message is finalized.
      __oResponseOptions = ResponseOptions.roDefault;
    }
  }	
}
