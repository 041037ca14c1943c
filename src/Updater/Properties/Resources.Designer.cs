namespace Updater.Properties
{
	/// <summary>
	/// Strongly typed strings of Resources.resx, in the thread's UI culture.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new global::Updater.SingleAssemblyComponentResourceManager(typeof(Resources));
				}
				return resourceMan;
			}
		}

		internal static string AbortUpdate { get { return ResourceManager.GetString("AbortUpdate"); } }
		internal static string Checking { get { return ResourceManager.GetString("Checking"); } }
		internal static string UpToDate { get { return ResourceManager.GetString("UpToDate"); } }
		internal static string UpdateConfirm { get { return ResourceManager.GetString("UpdateConfirm"); } }
		internal static string ConfirmTitle { get { return ResourceManager.GetString("ConfirmTitle"); } }
		internal static string Yes { get { return ResourceManager.GetString("Yes"); } }
		internal static string No { get { return ResourceManager.GetString("No"); } }
		internal static string UpdateCanceled { get { return ResourceManager.GetString("UpdateCanceled"); } }
		internal static string Downloading { get { return ResourceManager.GetString("Downloading"); } }
		internal static string UpdateCompleted { get { return ResourceManager.GetString("UpdateCompleted"); } }
		internal static string UpdateFailed { get { return ResourceManager.GetString("UpdateFailed"); } }
		internal static string Start { get { return ResourceManager.GetString("Start"); } }
		internal static string Close { get { return ResourceManager.GetString("Close"); } }
	}
}
