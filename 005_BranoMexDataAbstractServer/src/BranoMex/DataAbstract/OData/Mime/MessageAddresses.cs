using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BranoMex.DataAbstract.OData.Mime
{
	/// <summary>
	/// An ordered list of addresses that prints as one comma-separated header value.
	/// </summary>
	class MessageAddresses : List<MessageAddress>
	{
		/// <summary>
		/// Adds address to collection.
		/// </summary>
		public MessageAddress Add(string name, string address)
		{
			MessageAddress retVal = new MessageAddress();
			retVal.Name = name;
			retVal.Address = address;
			// The argument is a MessageAddress, so this resolves to List.Add and does not recurse.
			this.Add(retVal);

			return retVal;
		}
		
		/// <summary>
		/// Adds address to collection. 
		/// 
		/// Note: Address parsed from string like 'Display name &lt;address&gt;'.
		/// </summary>
		public MessageAddress Add(string address)
		{
			MessageAddress retVal = new MessageAddress();
			retVal.FromString(address);
			// Resolves to List.Add(MessageAddress), not to either string overload.
			this.Add(retVal);
			return retVal;
		}

		/// <summary>
		/// Returns this as string. 
		/// </summary>
		public override string ToString()
		{
			StringBuilder retVal = new StringBuilder();
			bool firstAddress = true;
			if(this != null)
			{
				foreach(MessageAddress address in this)
				{
					if(!firstAddress)
					{
						retVal.Append(", ");
					}
					else
					{
						firstAddress = false;
					}
					// Append(object) calls MessageAddress.ToString, so each entry prints as "name
					// <address>", joined by ", ".
					retVal.Append(address);
				}
			}
			return retVal.ToString();
		}

		/// <summary>
		/// Parses input string of addresses and returns Addresses object.
		/// </summary>
		public static MessageAddresses ParseAddresses(IEnumerable<string> addresses)
		{
			MessageAddresses retVal = new MessageAddresses();
			// Null input gives an empty collection. Each string is parsed as exactly one address
			// and is not split on commas. A null entry makes FromString throw.
			if(addresses != null)
			{
				using(var enumerator = addresses.GetEnumerator())
				{
					while(enumerator.MoveNext())
					{
						string address = enumerator.Current;
						retVal.Add(MessageAddress.ParseAddress(address));
					}
				}
			}
			return retVal;
		}
		
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public MessageAddresses() : base()
		{
		}
		
		/// <summary>
		/// Creates an empty collection with the given capacity.
		/// </summary>
		public MessageAddresses(int capacity) : base(capacity)
		{
		}
		
		/// <summary>
		/// Creates a collection holding the given addresses.
		/// </summary>
		public MessageAddresses(IEnumerable<MessageAddress> collection) : base(collection)
		{
		}
        #endregion

    }
}
