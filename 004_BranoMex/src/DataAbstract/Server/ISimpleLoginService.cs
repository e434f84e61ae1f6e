/*
 * Extends the base login contract with a login by user ID and password that reports success as a
 * bool and fills an out UserInfo, plus the matching Begin/End asynchronous pair.
 */
using System;
using BranoMex.SDK;
namespace BranoMex.DataAbstract.Server {
 public interface ISimpleLoginService : IBaseLoginService 
 {
  #region default login service methods

  /// <summary>Login.</summary>
  bool Login(string aUserID, string aPassword, out UserInfo aUserInfo);
  #endregion
 }

 public interface ISimpleLoginService_Async : IBaseLoginService_Async {
  #region default login service methods

  /// <summary>Login.</summary>
  IAsyncResult BeginLogin(string aUserID, string aPassword, AsyncCallback ___callback, Object ___userData);
  bool EndLogin(IAsyncResult ___asyncResult, out UserInfo aUserInfo);
  #endregion
 }

}
