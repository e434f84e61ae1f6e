/*
 * Defines the interop contracts through which a host and plugin modules talk. A host asks a module
 * for its plugin count and indexed descriptors, checks a descriptor's plugin type or interface,
 * and then creates a plugin by name with CreateInstance. The module controller hands out image
 * list handles and holds the host reference. Visual plugins are embedded by native window handle,
 * and actions are paired with an action link set through SetActionLink.
 */
using System;
using System.Runtime.InteropServices;
using BranoMex.Hydra.Actions;
using System.Windows.Forms;

namespace BranoMex.Hydra.CrossPlatform
{
	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("A569CC38-35A5-4D66-9704-8F55B179A98A")]
	public interface IHYCrossPlatformPluginTypesProvider : IHYCrossPlatformInterface
	{
		Type[] GetPluginTypes();
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("65AD4B74-55E9-4a3e-9CDE-3730A939C075")]
	public interface IHYCrossPlatformModuleController : IHYCrossPlatformInterface
	{
		/// <summary>
		/// Returns native handles for the small and large image lists rather than managed objects.
		/// </summary>
		IntPtr GetSmallImages();
		IntPtr GetLargeImages();
		IHYCrossPlatformHost Host{ get; set; }

	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("52CEA3A5-7AAF-4bfa-97E4-7E77A9E086F6")]
	public interface IHYCrossPlatformModule : IHYCrossPlatformInterface
	{
		IHYCrossPlatformPlugin CreateInstance( string pluginName ); 
		IHYCrossPlatformModuleController GetModuleController();
		int PluginCount{ get; }
		/// <summary>
		/// IndexerName sets the indexer's metadata name to Plugin, which is the name callers
		/// outside C# see.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Plugin")]
		IHYCrossPlatformPluginDescriptor this[int index]{ get; }
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("DE5B5054-EA99-43B3-AC37-46CB98747ED7")]
	public interface IHYCrossPlatformPluginDescriptor : IHYCrossPlatformInterface
	{
		/// <summary>
		/// Reports whether the plugin supports the interface identified by the Guid, which is
		/// passed by reference.
		/// </summary>
		bool CheckPluginInterface( ref Guid pluginInterfaceId );
		bool CheckPluginType(string pluginType);
		string Name{ get; }
		string UserData{ get; }
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("03786A79-3EE2-487E-9699-CD01555E0DD9")]
	public interface IHYCrossPlatformSilverlightHost : IHYCrossPlatformHost
	{
		/// <summary>
		/// flags takes the Get or Create values of GetAutomationObjectFlag, and the object comes
		/// back through the dispatcher reference.
		/// </summary>
		void GetAutomationObject( string id, GetAutomationObjectFlag flags, ref object dispatcher );
		void NotifyError(string error, string source, int line, int column);
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("BAFCD418-3886-4B37-9837-8B5C4323BD11")]
	public interface IHYCrossPlatformPluginDescriptorEx : IHYCrossPlatformPluginDescriptor
	{
		/// <summary>
		/// Repeats the base descriptor's members and adds major and minor version numbers, a
		/// description and a required privilege.
		/// </summary>
		bool CheckPluginInterface( ref Guid pluginInterfaceId );
		bool CheckPluginType(string pluginType);
		string Name{ get; }
		string UserData{ get; }
		int MajorVersion{ get; }
		int MinorVersion{ get; }
		string Description{ get; }
		string RequiredPrivilege{ get; }
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("A8F3D290-7F65-476F-B5D8-427B5F6D6A3B")]
	public interface IHYCrossPlatformVisualPlugin : IHYCrossPlatformInterface
	{
		/// <summary>
		/// Takes the parent as a raw window handle, so the plugin can be embedded in a native
		/// window.
		/// </summary>
		void ShowParented( IntPtr parent );
		void SetSize( int width, int height );
		void Hide();
		void Show();
		bool HandleKeyboardAccelerator( ushort @char );
		int GetDialogCode();
		IntPtr GetHandle();
		bool ProcessTabKey( bool forward );
		bool SelectEntryControl( bool forward );
		void SetFocus();

		bool Visible{ get; set; }
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("F503BF54-6FD8-4542-9ED3-DCFDC8D35CE5")]
	public interface IHYCrossPlatformAction : IHYCrossPlatformInterface
	{
		void DoExecute();
		void DoUpdate();
		/// <summary>
		/// The link's Set methods pair one for one with the action's settable properties, with Name
		/// matching SetComponmentName.
		/// </summary>
		void SetActionLink( IHYCrossPlatformActionLink link );
          string Name{ get; set; }
          string Caption{ get; set; }
          string Hint{ get; set; }
          bool Enabled{ get; set; }
          bool Visible{ get; set; }
          bool Checked{ get; set; }
          int ImageIndex{ get; set; }
          string RequiredPrivilege{ get; set; }
          string UserData{ get; set; }
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("EF33E7F7-4E37-4063-B606-A25EBBE8E856")]
	public interface IHYCrossPlatformActionLink : IHYCrossPlatformInterface
	{
		void SetComponmentName( string value );
          void SetCaption( string value );
          void SetHint( string value );
          void SetEnabled( bool value );
          void SetVisible( bool value );
          void SetChecked( bool value );
          void SetImageIndex( int value );
          void SetRequiredPrivilege( string value );
          void SetUserData( string value );
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("DB4051FB-6A49-4ca6-920D-42234E1F578F")]
	public interface IHYCrossPlatformStringList : IHYCrossPlatformInterface
	{
		void Add( string value );
		void Insert( int index, string value );
		void Remove( int index );
		int Count { get; }

		/// <summary>
		/// Exposes the indexer under the metadata name Strings for callers outside C#.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Strings")]
		string this[int index] { get; set; }
	}

	[Delphi(Unit = "Hydra.Core.Interfaces.pas")]
	[Guid("13ffb588-663e-4b8a-b81b-811ef2e056ed")]
	public interface IHYCrossPlatformWrapper : IHYCrossPlatformInterface
	{
		/// <summary>
		/// Receives the managed plugin type that the wrapper is to instantiate internally.
		/// </summary>
		void CreateInternalInstance( Type pluginType );
	}
}
