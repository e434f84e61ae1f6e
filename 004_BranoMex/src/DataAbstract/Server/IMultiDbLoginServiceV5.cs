/*
 * Adds calls to the multi-database login contract that list the connection names and return the
 * default name. Each call also comes as a Begin/End asynchronous pair whose End method takes the
 * IAsyncResult from the matching Begin.
 */
using System;
using BranoMex.SDK;
namespace BranoMex.DataAbstract.Server {
 public interface IMultiDbLoginServiceV5 : IMultiDbLoginService 
 {
   #region get connection name
   string [] GetConnectionNames();

   string GetDefaultConnectionName();
   #endregion
 }

 public interface IMultiDbLoginServiceV5_Async : IMultiDbLoginService_Async {
  #region get connection name

  /// <summary>GetConnectionNames.</summary>
  IAsyncResult BeginGetConnectionNames(AsyncCallback ___callback, Object ___userData);
  string [] EndGetConnectionNames(IAsyncResult ___asyncResult);

  /// <summary>GetDefaultConnectionName.</summary>
  IAsyncResult BeginGetDefaultConnectionName(AsyncCallback ___callback, Object ___userData);
  string EndGetDefaultConnectionName(IAsyncResult ___asyncResult);
  #endregion
 }

}
