/*
 * Holds one token as an unchangeable pair of a kind and its text. The text is kept both as a
 * string and as a character array, which is built once when the token is created.
 */
namespace BranoMex.DataAbstract.Server.DASQL
{
  //----------------------------------------------------------
  internal class RTToken
  {
    //------------------------------------------------------
    private readonly TokenKind kind;

    //------------------------------------------------------
    private readonly char[] valueChars;

    //------------------------------------------------------
    private readonly string value;

    //------------------------------------------------------
    public RTToken(TokenKind kind, string value)
    {
      this.kind = kind;
      this.value = value;
      // ToCharArray throws on a null value, so every token needs non-null text. An empty string
      // gives an empty array.
      valueChars = value.ToCharArray();
    }

    //------------------------------------------------------
    public TokenKind TokenKind => kind;

    //------------------------------------------------------
    public char[] ValueChars => valueChars;

    //------------------------------------------------------
    public string Value => value;
  }
}
