/*
 * Declares the remote session manager service contract. It covers configuration, sessions keyed by
 * string ID and grouped by application ID, a session timeout, event messages stored per session,
 * event subscriptions, and login and logout. Session data and messages are passed as Binary.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

[assembly:BranoMex.SDK.RODLFile("MTcW6bh7M0ClKJe0fqSlCA", "ISLdYXkixPSVVD2UI9FdYY")]

namespace BranoMex.SDK.Server
{
  public interface IOlympiaSessionManager : IROService
  {
    /// <summary>
    /// Configuration is read and written as one whole object.
    /// </summary>
    OlympiaSessionManagerConfiguration ReadConfiguration();
    void UpdateConfiguration(OlympiaSessionManagerConfiguration configuration);
    bool CheckSession(string sessionId);
    /// <summary>
    /// Takes the owning application ID and initial session data, and reports success as a bool.
    /// </summary>
    bool CreateSession(string sessionId, string applicationId, Binary sessionData);
    OlympiaUserSession ReadSession(string sessionId);
    void TouchSession(string sessionId);
    void UpdateSession(string sessionId, Binary sessionData);
    bool DeleteSession(string sessionId);
    /// <summary>
    /// Clears, counts and lists sessions per application ID rather than per session.
    /// </summary>
    void ClearSessions(string applicationId);
    int GetSessionCount(string applicationId);
    Guid[] GetAllSessions(string applicationId);
    int GetTimeout();
    void SetTimeout(int value);
    void RegisterForSessionEvents(string applicationId);
    void StoreMessage(string sourceId, Binary message);
    void StoreMessageEx(string sourceId, Guid[] destinationId, Binary data);
    /// <summary>
    /// Takes event IDs such as those returned by GetMessagesEx.
    /// </summary>
    void RemoveEventMessage(string sessionId, Guid[] eventId);
    /// <summary>
    /// Returns an int and packs all messages into one Binary out value, whereas GetMessagesEx
    /// returns parallel arrays of event IDs and event data.
    /// </summary>
    int GetMessages(string sessionId, out Binary messages);
    void GetMessagesEx(string sessionId, out Guid[] eventId, out Binary[] eventData);
    void RegisterActiveEvents(Guid[] users);
    void UnregisterActiveEvents(Guid[] users);
    void RegisterEventSubscription(string sessionId, string subscriptionId);
    void UnregisterEventSubscription(string sessionId, string subscriptionId);
    string[] GetEventSubscriptions(string sessionId);
    string[] GetEventSubscribers(string subscriptionId);
    bool CheckEventSubscription(string sessionId, string subscriptionId);
    void Login(string username, string password);
    void Logout();
  }
}
