/*
 * Contracts for collection items that have a name, an integer key or a default flag, plus
 * callbacks an item can use to report a rename or a default change.
 */
namespace BranoMex.Common.Collections
{
	public interface IDefaultChangeNotification {
		void SetDefaultItem(IObjectWithDefault item);
		bool Changing { get; }
	}

	public interface INameChangeNotification {
		void OnItemChangeName(INamedObject item, string newName);
	}

	public interface INamedObject {
		string Name { get; set; }
	}

	public interface IObjectWithDefault {
		bool Default { get; set; }
		IDefaultChangeNotification DefaultChangeNotification { get; set; }
	}

	public interface IObjectWithKey {
		int Key { get; }
	}
}
