/*
 * Declares a service contract that extends session management with messages addressed by session
 * IDs, retrieval and removal of event messages, active-event registration, and login and logout.
 */
namespace BranoMex.SDK.Server
{
	public interface IOlympia : IOlympiaSessionManager, BranoMex.SDK.IROService
  {
    void StoreMessageEx(string SourceSessionID, System.Guid[] DestinationSessionIDs, BranoMex.SDK.Types.Binary Data);
    void RemoveEventMessage(string SessionID, System.Guid[] EventID);
    void GetMessagesEx(string SessionID, out System.Guid[] EventIDs, out BranoMex.SDK.Types.Binary[] EventData);
    void RegisterActiveEvents(System.Guid[] SessionIDs);
    void UnregisterActiveEvents(System.Guid[] SessionIDs);
    void Login(string UserName, string Password);
    void Logout();
  }
}
