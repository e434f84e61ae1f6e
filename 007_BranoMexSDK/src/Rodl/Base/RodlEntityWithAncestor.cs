/*
 * Adds an ancestor reference that is stored only as a name. The name is persisted in the XML
 * "Ancestor" attribute and resolved through the owning library when read.
 */
using System.Xml;

namespace BranoMex.SDK.Rodl.Base
{
	public abstract class RodlEntityWithAncestor : RodlEntity
	{
		private string fAncestorName;

		#region properties

		public string AncestorName
		{
			get {return fAncestorName;}
			set {fAncestorName = value;}
		}

		/// <summary>
		/// Each read looks the name up in OwnerLibrary, giving null when the name is empty or there
		/// is no library. Setting the property stores only the name.
		/// </summary>
		public RodlEntity AncestorEntity
		{
			get
			{
				if (string.IsNullOrEmpty(AncestorName))
				{
					return null;
				}

				RodlLibrary library = OwnerLibrary;

				if (library != null)
				{
					return library.FindEntity(AncestorName);
				}

				return null;
			}

			set
			{
				if (value != null)
				{
					AncestorName = value.Name;
				}
				else
				{
					AncestorName = null;
				}
			}
		}

		#endregion properties

		protected internal override void LoadFromNode(XmlNode node)
		{
			base.LoadFromNode(node);

			// When the attribute is missing, the current ancestor name is kept.
			if (node.Attributes["Ancestor"] != null)
			{
				fAncestorName = node.Attributes["Ancestor"].Value;
			}
		}

		protected internal override void SaveToNode(XmlNode node, bool flattenUsedRODLs)
		{
			base.SaveToNode(node, flattenUsedRODLs);
			((XmlElement) node).SetAttribute("Ancestor", fAncestorName);
		}
	}
}
