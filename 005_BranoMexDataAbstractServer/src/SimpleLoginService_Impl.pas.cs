/*
 * Handles SimpleLoginService's Login call. It reads the user ID and password, calls
 * ISimpleLoginService.Login, and replies with the boolean result and the UserInfo out value under
 * SimpleLoginService/LoginResponse. UserInfo is registered with an ObjectDisposer right after the
 * call and released in finally. The LoginEx and Logout invokers come from
 * BaseLoginService_Invoker.
 */
namespace BranoMex.DataAbstract.Server
{
  using System.Reflection;
	
	using BranoMex.SDK;
	using BranoMex.SDK.Server;

  [Obfuscation(Exclude = true)]
  [InvokerAttribute]
  public class SimpleLoginService_Invoker : BaseLoginService_Invoker	{
    public static new void Invoke_Login(IROService __Instance, IMessage __Message, IServerChannelInfo __ServerChannelInfo, out ResponseOptions __oResponseOptions)	{
      var __Disposer = new ObjectDisposer(1);
      try {
        string _aUserID;
        string _aPassword;
        bool _Result;
        UserInfo _aUserInfo;

        _aUserID = __Message.ReadUtf8String ("aUserID");
        _aPassword = __Message.ReadUtf8String ("aPassword");

        _Result = ((ISimpleLoginService) __Instance).Login (_aUserID, _aPassword, out _aUserInfo);
      __Disposer.Add(_aUserInfo);
        __Message.InitializeResponseMessage(__ServerChannelInfo, "DataAbstract4", "SimpleLoginService", "LoginResponse");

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
