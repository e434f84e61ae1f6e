/*
 * Handles MultiDbLoginService's Login call. It reads the user ID, password and connection name,
 * calls IMultiDbLoginService.Login, and replies with the boolean result and the UserInfo out
 * value. Deriving from BaseLoginService_Invoker also exposes the LoginEx and Logout invokers
 * through this type.
 */
namespace BranoMex.DataAbstract.Server
{
  using System.Reflection;
	
	using BranoMex.SDK;
  using BranoMex.SDK.Server;

  [InvokerAttribute]
  [Obfuscation(Exclude = true)]
  public class MultiDbLoginService_Invoker : BaseLoginService_Invoker	{
    public static void Invoke_Login(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(1);
      try {
        string _aUserID;
        string _aPassword;
        string _aConnectionName;
        bool _Result;
        UserInfo _aUserInfo;

        _aUserID = __Message.ReadUtf8String ("aUserID");
        _aPassword = __Message.ReadUtf8String ("aPassword");
        _aConnectionName = __Message.ReadUtf8String ("aConnectionName");

        _Result = ((IMultiDbLoginService) __Instance).Login (_aUserID, _aPassword, _aConnectionName, out _aUserInfo);
      // UserInfo is registered right after the call and before it is serialized, so the finally
      // block releases it whether writing the reply succeeds or throws.
      __Disposer.Add(_aUserInfo);
        __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "MultiDbLoginService", "LoginResponse");

        __Message.WriteBoolean("Result", _Result);
        __Message.Write("aUserInfo", _aUserInfo, typeof(UserInfo), StreamingFormat.Default);
     		__Message.FinalizeMessage();

     		__oResponseOptions = ResponseOptions.roDefault;
      } finally	{
     		__Disposer.Dispose();
    	}
    }
  }
}
