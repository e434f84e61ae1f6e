namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Who an event goes to (IRecipientListEventTargets, ISelectiveEventTargets); null means every
  /// subscribed client.
  /// </summary>
  public interface IEventTargets
  {
  }
}
