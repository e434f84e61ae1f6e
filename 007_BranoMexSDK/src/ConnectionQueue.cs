using System;
using BranoMex.InternetPack;

namespace BranoMex.SDK {
  /// <summary>
  /// A queue to store the established TCP/IP connections until they can be re-used or expire
  /// </summary>
  internal sealed class ConnectionQueue : IDisposable {

    private readonly int _capacity;
    private int _headIndex, _tailIndex;

    private readonly Connection[] _connections;
    private int _count;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="capacity">the maximum queue size</param>
    public ConnectionQueue(int capacity) {
      _capacity = capacity;
      _connections = new Connection[_capacity];
      _count = 0;
      _headIndex = 0;
      _tailIndex = 0;
    }

    /// <summary>
    /// Number of items in the queue
    /// </summary>
    public int Count {
      get { return _count; }
    }

    /// <summary>
    /// Enqueue a connection
    /// </summary>
    /// <param name="connection">connection</param>
    public void Enqueue(Connection connection) {
      if (_count == _capacity) {
        throw new ArgumentOutOfRangeException();
      }
      if (connection == null) {
        throw new ArgumentNullException("connection");
      }
      _connections[_tailIndex] = connection;
      _tailIndex = (_tailIndex + 1) % _capacity;
      _count++;
    }

    /// <summary>
    /// Dequeue a connection
    /// </summary>
    /// <returns>the connection</returns>
    public Connection Dequeue() {
      if (_count == 0) {
        throw new ArgumentOutOfRangeException();
      }
      var connection = _connections[_headIndex];
      // Emptied slots must be null because Expire and Dispose scan every slot.
      _connections[_headIndex] = null;
      _count--;
      _headIndex = (_headIndex + 1) % _capacity;
      return connection;
    }

    /// <summary>
    /// Expire connections based on the last used time
    /// </summary>
    /// <param name="expirationTime">a date</param>
    public void Expire(DateTime expirationTime) {
      var anyExpired = false;
      for (var i = _capacity - 1; i >= 0; i--) {
        var connection = _connections[i];
        // Only connections last used strictly before expirationTime are closed.
        if (connection == null || connection.LastUsed >= expirationTime) {
          continue;
        }
        anyExpired = true;
        connection.Dispose();
        _connections[i] = null;
      }
      // When nothing expired the indices stay as they were.
      if (!anyExpired) {
        return;
      }
      // Survivors are packed from index 0 in array order, e.g. survivors at slots 1 and 3 of 4
      // move to 0 and 1, leaving count 2 and tail 2.
      _headIndex = 0;
      _tailIndex = 0;
      _count = 0;
      for (var i = 0; i < _capacity; i++) {
        var connection = _connections[i];
        if (connection == null) {
          continue;
        }
        // Clear the slot before re-adding, since Enqueue writes at an index no higher than i and
        // the old copy would remain otherwise.
        _connections[i] = null;
        Enqueue(connection);
      }
    }

    #region IDisposable implementation

    public void Dispose() {
      for (var i = 0; i < _capacity; i++) {
        var connection = _connections[i];
        if (connection == null) {
          continue;
        }
        _connections[i] = null;
        try {
          connection.Dispose();
        }
        catch (Exception) { }
      }
    }
    #endregion
  }
}
