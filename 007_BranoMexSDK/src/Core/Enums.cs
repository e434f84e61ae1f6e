namespace BranoMex.SDK
{
    /// <summary>
    /// Kind of a message on the wire. The numbers of Event, QueryServiceInfo, Poll and PollResponse
    /// are the codes the JSON and BSON messages carry.
    /// </summary>
    public enum MessageType
    {
        Message = 0,
        Request = 1,
        Event = 2,
        Response = 3,
        QueryServiceInfo = 4,
        QueryServiceInfoResult = 5,
        Exception = 6,
        Poll = 128,
        PollResponse = 129
    }

    /// <summary>
    /// How a value is streamed. The older spellings that callers use stand as aliases of the
    /// value they mean.
    /// </summary>
    public enum StreamingFormat
    {
        Default,
        AnsiString,
        WideString,
        Utf8String,
        Variant,
        Currency,
        Decimal,
        DataSet,

        Standard = Default,
        Native = Default,
        NCS = Default,
        UTF8String = Utf8String,
        StringU = Utf8String,
        ArrayOfUTF8String = Utf8String,
        StringA = AnsiString,
        StringW = WideString,
        Ansi = AnsiString,
        Unicode = WideString,
        Utf8 = Utf8String
    }

    public enum TransferDirection
    {
        Send,
        Receive
    }

    public enum MessageEnvelopeAction
    {
        Wrap,
        Unwrap
    }

  public enum ParameterDirection
  { In, InOut, Out, Result,
    Input = In, InputOutput = InOut, pdIn = In, pdInOut = InOut, pdOut = Out, pdResult = Result }
}
