/*
 * Holds assembly-qualified type name strings, so these types can be named without a compile-time
 * reference to their assemblies. DesigntimeAssembly embeds the same version as Version, so the two
 * must change together.
 */
using System;

namespace BranoMex.Hydra.Internal
{
	internal static class DesigntimeConsts
	{
		public const string Version = "6.7.0.1355";
		public const string DesigntimeAssembly = "BranoMex.Hydra.DesignTime, Version=6.7.0.1355, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098";
		public const string CodeDomSerializer = "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
		public const string UITypeEditor = "System.Drawing.Design.UITypeEditor, System.Drawing, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
	}
}
