using BranoMex.SDK.Helpers;
using Xunit;

namespace BranoMex.Tests.Sdk
{
  public class BinHelpersTests
  {
    [Fact]
    public void CurrencyTravelsAsEightLittleEndianBytesScaledByTenThousand()
    {
      byte[] buffer = BinHelpers.CurrencyToBuffer(-1.5m);
      // -1.5 times 10,000 is -15000, written as a 64-bit little-endian integer. The round trip
      // must give back -1.5 exactly.
      Assert.Equal(new byte[] { 0x68, 0xC5, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, buffer);
      Assert.Equal(-1.5m, BinHelpers.CurrencyFromBuffer(buffer));
    }

    [Fact]
    public void BigEndianLengthPrefixReadsBackAndWrongSizesAreRefused()
    {
      byte[] buffer = new byte[4];
      BinHelpers.Int32ToBigEndianBuffer(0x01020304, buffer);
      Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer);
      Assert.Equal(0x01020304, BinHelpers.Int32FromBigEndianBuffer(buffer));
      // Only a 4-byte buffer is accepted; 3 bytes must fail.
      Assert.ThrowsAny<System.Exception>(() => BinHelpers.Int32FromBigEndianBuffer(new byte[3]));
    }

    [Fact]
    public void HexStringShowsDigitsAndLettersOfEveryNibble()
    {
      // Every byte gives two uppercase digits, leading zeros included.
      Assert.Equal("0019AF7E", BinHelpers.HexStringFromBuffer(new byte[] { 0x00, 0x19, 0xAF, 0x7E }));
    }
  }
}
