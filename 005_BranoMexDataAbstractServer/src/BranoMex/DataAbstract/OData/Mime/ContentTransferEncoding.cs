namespace BranoMex.DataAbstract.OData.Mime
{
    /// <summary>
    /// Values of the MIME Content-Transfer-Encoding header.
    /// </summary>
    public enum ContentTransferEncoding
    {
        SevenBit,   // 7-bit (ASCII)
        EightBit,   // 8-bit (an extension of 7-bit US-ASCII)
        QuotedPrintable,    // The encoding can be carried out by some MIME software.
        Base64,    // The encoding can be carried out by some MIME software.
        Binary,
    }
}
