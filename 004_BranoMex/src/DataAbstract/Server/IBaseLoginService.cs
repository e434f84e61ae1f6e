/*
 * Login contract with synchronous and Begin/End asynchronous forms: it signs in with a single
 * login string and signs out. Each Begin call is paired with the End call that takes its
 * IAsyncResult and yields the result.
 */
using System;
using BranoMex.SDK;
namespace BranoMex.DataAbstract.Server {
 public interface IBaseLoginService : IROService  {

  /// <summary>LoginEx.</summary>
  bool LoginEx(string aLoginString);

  /// <summary>Logout.</summary>
  void Logout();
 }

 public interface IBaseLoginService_Async : IROService_Async {

  /// <summary>LoginEx.</summary>
  IAsyncResult BeginLoginEx(string aLoginString, AsyncCallback ___callback, Object ___userData);
  bool EndLoginEx(IAsyncResult ___asyncResult);

  /// <summary>Logout.</summary>
  IAsyncResult BeginLogout(AsyncCallback ___callback, Object ___userData);
  void EndLogout(IAsyncResult ___asyncResult);
 }

}
