/*
 * Provides static GUI setup helpers: a one-time initialization flag, and an action-group lookup by
 * type that forwards to the lookup by the type's full name.
 */
namespace Stetic {
	internal class Gui {
		private static bool initialized = false;

		internal static void Initialize(Gtk.Widget iconRenderer) {
			if (!initialized) {
				initialized = true;
			}
		}
	}

	internal class ActionGroups
	{
		public static Gtk.ActionGroup GetActionGroup (System.Type type)
		{
			return GetActionGroup (type.FullName);
		}

		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
