/*
 * Extends the base login contract with a login that takes a user ID, a password and a connection
 * name. It reports success as a bool and returns user details through an out UserInfo, in both
 * synchronous and Begin/End forms.
 */
using System;
using BranoMex.SDK;
namespace BranoMex.DataAbstract.Server {
 public interface IMultiDbLoginService : IBaseLoginService 
 {
    #region multi connection extension
    /// <summary>
    /// Login 
    /// </summary>
    bool Login(string aUserID, string aPassword, string aConnectionName, out UserInfo aUserInfo);
    #endregion
 }

 public interface IMultiDbLoginService_Async : IBaseLoginService_Async {
  #region multi connection extension

  /// <summary>Login.</summary>
  IAsyncResult BeginLogin(string aUserID, string aPassword, string aConnectionName, AsyncCallback ___callback, Object ___userData);
  bool EndLogin(IAsyncResult ___asyncResult, out UserInfo aUserInfo);
  #endregion
 }

}
