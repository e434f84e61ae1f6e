using System;
using System.IO;

namespace BranoMex.DataAbstract.Delphi
{
  /// <summary>
  /// Base of the Delphi-compatible value streams: the stream position and the conversions of
  /// Delphi's Currency (Int64 scaled by 10000) and 80-bit Extended values.
  /// </summary>
  public abstract class DelphiStreamBase
  {
    private readonly Stream fStream;

    protected DelphiStreamBase(Stream aStream)
    {
      fStream = aStream;
    }

    public Stream Stream
    {
      get { return fStream; }
    }

    public long Position
    {
      get { return fStream.Position; }
      set { fStream.Position = value; }
    }

    public static decimal CurrencyToDecimal(long value)
    {
      return decimal.FromOACurrency(value);
    }

    public static long DecimalToCurrency(decimal value)
    {
      return decimal.ToOACurrency(value);
    }

    /// <summary>
    /// Reads a little-endian 80-bit Extended: 64-bit mantissa with explicit integer bit, then 15
    /// exponent bits (bias 16383) and the sign bit.
    /// </summary>
    public static double ExtendedAsBytesToDouble(byte[] data)
    {
      ulong mantissa = BitConverter.ToUInt64(data, 0);
      int signExponent = data[8] | (data[9] << 8);
      bool negative = (signExponent & 0x8000) != 0;
      int exponent = signExponent & 0x7FFF;
      double result;
      if (exponent == 0 && mantissa == 0)
        result = 0;
      else if (exponent == 0x7FFF)
        result = (mantissa << 1) == 0 ? double.PositiveInfinity : double.NaN;
      else
        result = (mantissa * Math.Pow(2, -63)) * Math.Pow(2, exponent - 16383);
      return negative ? -result : result;
    }

    /// <summary>
    /// Writes a double as the 10 bytes of an 80-bit Extended, the form ExtendedAsBytesToDouble
    /// reads.
    /// </summary>
    public static byte[] DoubleToBytesInExtendedFormat(double value)
    {
      byte[] result = new byte[10];
      long bits = BitConverter.DoubleToInt64Bits(value);
      bool negative = bits < 0;
      int exponent = (int)((bits >> 52) & 0x7FF);
      ulong fraction = (ulong)bits & 0xFFFFFFFFFFFFFUL;
      ulong mantissa;
      int extendedExponent;
      if (exponent == 0 && fraction == 0)
      {
        mantissa = 0;
        extendedExponent = 0;
      }
      else if (exponent == 0x7FF)
      {
        mantissa = 0x8000000000000000UL | (fraction << 11);
        extendedExponent = 0x7FFF;
      }
      else if (exponent == 0)
      {
        // Subnormal double: normalize the fraction so the integer bit is set.
        int shift = 0;
        while ((fraction & 0x10000000000000UL) == 0)
        {
          fraction <<= 1;
          shift++;
        }
        mantissa = fraction << 11;
        extendedExponent = 1 - 1023 - shift + 16383;
      }
      else
      {
        mantissa = 0x8000000000000000UL | (fraction << 11);
        extendedExponent = exponent - 1023 + 16383;
      }
      BitConverter.GetBytes(mantissa).CopyTo(result, 0);
      int signExponent = extendedExponent | (negative ? 0x8000 : 0);
      result[8] = (byte)signExponent;
      result[9] = (byte)(signExponent >> 8);
      return result;
    }
  }
}
