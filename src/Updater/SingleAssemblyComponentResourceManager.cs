using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Resources;

namespace Updater
{
	/// <summary>
	/// A ComponentResourceManager that reads every culture from the main assembly, so no
	/// satellite folders are needed. A culture's set is Updater.X.en.resources beside the neutral
	/// Updater.X.resources; a culture without one falls back to its parent, then to the neutral set.
	/// </summary>
	public class SingleAssemblyComponentResourceManager : ComponentResourceManager
	{
		private readonly Type contextType;

		public SingleAssemblyComponentResourceManager(Type t) : base(t)
		{
			this.contextType = t;
		}

		protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
		{
			if (culture.Equals(CultureInfo.InvariantCulture))
			{
				return base.InternalGetResourceSet(culture, createIfNotExists, tryParents);
			}
			Stream stream = this.MainAssembly.GetManifestResourceStream(this.contextType, this.BaseNameField + "." + culture.Name + ".resources");
			if (stream != null)
			{
				return new ResourceSet(stream);
			}
			return tryParents ? this.InternalGetResourceSet(culture.Parent, createIfNotExists, tryParents) : null;
		}
	}
}
