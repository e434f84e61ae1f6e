/*
 * Extends the data service contract with array-based calls. One read takes an array of request
 * descriptors and returns an array of results. One update takes an array of deltas and returns an
 * array of deltas. Each call also has a Begin/End asynchronous pair, where the End method takes
 * the IAsyncResult from its Begin.
 */
using System;
using BranoMex.SDK;
namespace BranoMex.DataAbstract.Server {
 public interface ISimpleDataAbstractService : IDataAbstractService  {

  #region Service

  /// <summary>Retrieves Data.</summary>
  SimpleDataResult [] SimpleGetData(SimpleRequestInfo [] Request);

  
  /// <summary>Updates the Data in the Database.</summary>
  SimpleDelta [] SimpleUpdateData(SimpleDelta [] aDelta);

  #endregion
 }

 public interface ISimpleDataAbstractService_Async : IDataAbstractService_Async {
  #region Service

  /// <summary>Retrieves Data.</summary>
  IAsyncResult BeginSimpleGetData(SimpleRequestInfo [] Request, AsyncCallback ___callback, Object ___userData);
  SimpleDataResult [] EndSimpleGetData(IAsyncResult ___asyncResult);

  
  /// <summary>Updates the Data in the Database.</summary>
  IAsyncResult BeginSimpleUpdateData(SimpleDelta [] aDelta, AsyncCallback ___callback, Object ___userData);
  SimpleDelta [] EndSimpleUpdateData(IAsyncResult ___asyncResult);
  #endregion
 }

}
