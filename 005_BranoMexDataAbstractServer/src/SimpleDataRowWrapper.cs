/*
 * Serializes one row of a SimpleDataResultEx as a complex value, writing each field under its name
 * after converting the row's stored string into the type declared in the owner's field info.
 */
using System;
using System.IO;
using System.Globalization;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
	#region SimpleDataRowWrapper
	/// <summary>
	/// Holds only the owner and a row index, and reads the owner's field info and data when
	/// WriteComplex runs.
	/// </summary>
	public class SimpleDataRowWrapper : ComplexType
	{
        #region Private fields

        private readonly SimpleDataResultEx fOwner;
	    private readonly int fIndex;

        #endregion

        #region Constructor

        public SimpleDataRowWrapper(SimpleDataResultEx owner, int index)
	    {
	        this.fOwner = owner;
	        this.fIndex = index;
	    }

	    #endregion

	    #region IComplexType

	    public override void WriteComplex(Serializer serializer)
		{
			// A null FieldInfo writes no fields; otherwise the row must have at least as many
			// cells as there are fields, because each index i is read from it.
			for (int i = 0; i < (this.fOwner.FieldInfo?.Length ?? 0); i++)
			{
			    // A null cell is written as a null string whatever the field's declared type.
			    if (this.fOwner.Data[fIndex][i] == null)
			    {
			        serializer.WriteUtf8String(this.fOwner.FieldInfo[i].Name, null);
			        continue;
			    }

				switch (this.fOwner.FieldInfo[i].DataType)
				{
					case SimpleDataType.Currency:
						// Currency and Double parse with the invariant culture, so "12.50" reads
						// as 12.50 under any server locale; Int64 and Integer parse without a
						// format provider.
						serializer.WriteCurrency(this.fOwner.FieldInfo[i].Name, decimal.Parse(this.fOwner.Data[this.fIndex][i], NumberFormatInfo.InvariantInfo));
						break;
					case SimpleDataType.DateTime:
						serializer.WriteDateTime(this.fOwner.FieldInfo[i].Name, DateTimeConverter.ConvertToDateTime(this.fOwner.Data[this.fIndex][i]));
						break;
					case SimpleDataType.Double:
                        serializer.WriteDouble(this.fOwner.FieldInfo[i].Name, double.Parse(this.fOwner.Data[this.fIndex][i], NumberFormatInfo.InvariantInfo));
						break;
					case SimpleDataType.Guid:
                        serializer.WriteGuid(this.fOwner.FieldInfo[i].Name, new Guid(this.fOwner.Data[this.fIndex][i]));
						break;
					case SimpleDataType.Int64:
                        serializer.WriteInt64(this.fOwner.FieldInfo[i].Name, long.Parse(this.fOwner.Data[this.fIndex][i]));
						break;
					case SimpleDataType.Integer:
                        serializer.WriteInt32(this.fOwner.FieldInfo[i].Name, int.Parse(this.fOwner.Data[this.fIndex][i]));
						break;
					case SimpleDataType.Binary:
						// Binary cells hold Base64 text, which is decoded into a MemoryStream and
						// handed to the serializer.
						serializer.WriteBinary(this.fOwner.FieldInfo[i].Name, new MemoryStream(Convert.FromBase64String(this.fOwner.Data[this.fIndex][i])));
						break;
					case SimpleDataType.Boolean:
						// Boolean.Parse accepts "True" or "False" in any letter case and throws on
						// "1" or "0".
						serializer.WriteBoolean(this.fOwner.FieldInfo[i].Name, Boolean.Parse(this.fOwner.Data[this.fIndex][i]));
						break;
					// Any other declared type is written as the raw stored string.
					default:
                        serializer.WriteUtf8String(this.fOwner.FieldInfo[i].Name, this.fOwner.Data[this.fIndex][i]);
						break;
				}
			}
		}
		#endregion
	}
	#endregion
}
