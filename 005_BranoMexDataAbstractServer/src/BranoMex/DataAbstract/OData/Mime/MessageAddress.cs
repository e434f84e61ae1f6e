using System.Linq;
using System;
namespace BranoMex.DataAbstract.OData.Mime
{
	class MessageAddress
	{
		private string name;
		private string address;
		/// <summary>
		/// Defautl constructor.
		/// </summary>
		public MessageAddress()
		{
			this.name    = "";
			this.address = "";
		}
		
		/// <summary>
		/// Specifies the name of the address owner.
		/// </summary>
		public string Name
		{
			get{ return this.name; }
			set{ this.name = value; }
		}

		/// <summary>
		/// Specifies the email address.
		/// </summary>
		public string Address
		{
			get{ return this.address; }
			set{ this.address = value; }
		}

		/// <summary>
		/// Resets/clears all values.
		/// </summary>
		public void Clear()
		{
			this.name    = "";
			this.address = "";
		}

		/// <summary>
		/// Gets value indicating if object is owning some data.
		/// </summary>
		public bool IsSet()
		{
			// Both fields must be non-null; the constructor and Clear guarantee this, but the
			// setters do not.
			return (this.name.Length > 0 || this.address.Length > 0);
		}

		/// <summary>
		/// Returns this address as string what then can be used in mime header section.
		/// </summary>
		public override string ToString()
		{
			// The format is always "name <address>", so an empty name gives a leading space, as in
			// " <addr>".
			return string.Format("{0} <{1}>",name,address);
		}

		/// <summary>
		/// Assembles address from string like 'Display name &lt;address&gt;'.
		/// </summary>
		public void FromString(string input)
		{
			// "Name <addr>" gives name "Name" and address "addr". With no '<', the whole input
			// becomes the address, untrimmed. With no '>', everything after '<' is kept. Null
			// input throws.
			int index = input.IndexOf('<');
			if(index == -1)
			{
				this.address = input;
				this.name    = "";
			}
			else
			{
				this.name = input.Substring(0,index).Trim();
				input = input.Substring(index + 1);
				index = input.IndexOf('>');
				if(index != -1)
				{
					input = input.Substring(0,index);
				}
				this.address = input;
			}			
		}

		/// <summary>
		/// Parses email address from input string.
		/// </summary>
		public static MessageAddress ParseAddress(string address)
		{
			MessageAddress retVal = new MessageAddress();
			retVal.FromString(address);
			return retVal;
		}
    }
}
