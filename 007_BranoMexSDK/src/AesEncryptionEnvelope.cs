namespace BranoMex.SDK
{
  using System;
  using System.IO;
  using System.Security.Cryptography;
  using System.Drawing;
  using System.ComponentModel;

  using BranoMex.SDK.Helpers;
  #if ISLAND
  using BranoMex.SDK.Cirrus;
  using BranoMex.SDK.Cirrus.Security.Cryptography;
#endif

  [ToolboxBitmap(typeof(MessageEnvelope), "Glyphs.AesEncryptionEnvelope.png")]
  public class AesEncryptionEnvelope : MessageEnvelope
  {
    private const string CATEGORY_ENCRYPTION = "Encryption";
    private const string IV = "@1B2c3D4e5F6g7H8";
    private const int BLOCK_SIZE = 16; // AES block size in bytes

    public AesEncryptionEnvelope()
    {
      // empty
    }

    public AesEncryptionEnvelope(string password)
      : this()
    {
      this.Password = password;    
    }

    private byte[] fEncodedPassword;
    private string fPassword;


    [Category(CATEGORY_ENCRYPTION)]
    public string Password
    {
      get { return this.fPassword; }
      set
      {
        this.fPassword = value;
        this.EncodePassword();
      }
    }

    public override string DefaultEnvelopeMarker
    {
      get { return "AES"; }
    }

    protected override MemoryStream InternalWrap(Stream source, byte[] header, Guid clientId)
    {      
      long LComposedDataLength = source.Length - source.Position;
      byte[] LDataLength = BinHelpers.Int32ToBuffer((int)LComposedDataLength);
      byte[] LNewHeader = new byte[header.Length + LDataLength.Length];
      Array.Copy(header, LNewHeader, header.Length);
      Array.Copy(LDataLength, 0, LNewHeader, header.Length, LDataLength.Length);
      return InternalEncrypt(source, LNewHeader);
    }

    protected override MemoryStream InternalUnwrap(Stream source)
    {
      byte[] LDataLength = new byte[4];
      int LRead = source.Read(LDataLength, 0, 4);
      if (LRead != 4) 
        throw new Exception("Unexpected end of stream.");

      int LComposedDataLength = BinHelpers.Int32FromBuffer(LDataLength);
      
      MemoryStream LDest = new MemoryStream();
      this.InternalDecrypt(source, LDest);
      
      if (LDest.Length < LComposedDataLength)
        throw new Exception("Decryption error. Invalid length of the stream.");
      
      LDest.SetLength(LComposedDataLength);
      return LDest;
    }

    private void EncodePassword()
    {
      if (string.IsNullOrEmpty(this.Password))
      {
        fEncodedPassword = null;
        return;
      }

      fEncodedPassword = new byte[32];

      byte[] LPasswordBuffer = BinHelpers.Utf8StringToBuffer(this.Password);

      SHA1CryptoServiceProvider LSHA1 = new SHA1CryptoServiceProvider();
      Array.Copy(LSHA1.ComputeHash(LPasswordBuffer), fEncodedPassword, 20);

      MD5CryptoServiceProvider LMD5 = new MD5CryptoServiceProvider();
      Array.Copy(LMD5.ComputeHash(LPasswordBuffer), 0, fEncodedPassword, 20, 12);
    }

    private CryptoStream GetCryptoStream(Stream baseStream, CryptoStreamMode mode)
    {
      if (fEncodedPassword == null)
        throw new Exception("No password configured for AesEncryptionEnvelope.");
      
      RijndaelManaged LAesAlgorithm = new RijndaelManaged();
      LAesAlgorithm.Mode = CipherMode.CBC;
      LAesAlgorithm.Padding = PaddingMode.None;
      LAesAlgorithm.Key = fEncodedPassword;
      LAesAlgorithm.IV = System.Text.Encoding.UTF8.GetBytes(IV);
      
      ICryptoTransform LCryptoTransform = (mode == CryptoStreamMode.Write) ?
        LAesAlgorithm.CreateEncryptor() : LAesAlgorithm.CreateDecryptor();
      
      return new CryptoStream(baseStream, LCryptoTransform, mode);
    }

    private MemoryStream InternalEncrypt(Stream source, byte[] header)
    {
      MemoryStream LDest = new MemoryStream(header.Length + 
        GetEstimatedStreamLength(source));
      LDest.Write(header, 0, header.Length);
      using (CryptoStream LCrypto = this.GetCryptoStream(LDest, CryptoStreamMode.Write))
      {
        int LNonBlockSize;
        long LStartPosition = source.Position;
        StreamHelpers.CopyStreamToStream(source, LCrypto);
        LNonBlockSize = (int)(source.Length - LStartPosition - LDest.Length) + header.Length;
        if (LNonBlockSize != 0)
        {
          LNonBlockSize = BLOCK_SIZE - LNonBlockSize;
          byte[] LDummy = new byte[LNonBlockSize];
          LCrypto.Write(LDummy, 0, LNonBlockSize);
        }
        LCrypto.FlushFinalBlock();
        MemoryStream LSafeDest = new MemoryStream(LDest.GetBuffer());
        LSafeDest.SetLength(LDest.Length);
        return LSafeDest;
      }
    }
    
    private void InternalDecrypt(Stream source, Stream destination)
    {
      using (CryptoStream LCrypto = this.GetCryptoStream(source, CryptoStreamMode.Read))
      {
        StreamHelpers.SetStreamCapacity(destination, source, 
          GetEstimatedStreamLength(source));
        StreamHelpers.CopyStreamToStream(LCrypto, destination);
      }
    }

    private static int GetEstimatedStreamLength(Stream source)
    {
      int LSourceLength;
      try
      {
        LSourceLength = (int)(source.Length - source.Position);
      }
      catch (NotSupportedException)
      {
        return -1;
      }
      int LLength = (LSourceLength / BLOCK_SIZE) * BLOCK_SIZE;
      if (LLength < LSourceLength)
        LLength += BLOCK_SIZE;
      return LLength;
    }
  }
}
