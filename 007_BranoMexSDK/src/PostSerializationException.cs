/*
 * Declares an exception type built with or without a message.
 */
using System;

namespace BranoMex.SDK {
  public class PostSerializationException : Exception {
    public PostSerializationException() {
    }

    public PostSerializationException(String iMessage) : base(iMessage) {
    }
  }
}
