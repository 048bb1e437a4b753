/*
 * Typed getters over the assembly's embedded resource set named bcpgui.Properties.Resources. Each
 * access looks the image up again by name through one shared ResourceManager and casts it to
 * Bitmap.
 */
using System.Drawing;
using System.Resources;

namespace bcpgui.Properties
{
	/// <summary>
	/// The program's images, read from Resources.resx.
	/// </summary>
	internal static class Resources
	{
		private static ResourceManager resourceManager = new ResourceManager("bcpgui.Properties.Resources", typeof(Resources).Assembly);

		/// <summary>
		/// GetObject returns null for a name the set does not hold, so a missing image comes back
		/// as null.
		/// </summary>
		internal static Bitmap Open_Icon { get { return (Bitmap)resourceManager.GetObject("Open_Icon"); } }
		internal static Bitmap Download_Icon { get { return (Bitmap)resourceManager.GetObject("Download_Icon"); } }
		internal static Bitmap Cancel_Icon { get { return (Bitmap)resourceManager.GetObject("Cancel_Icon"); } }
		internal static Bitmap Tools_Icon { get { return (Bitmap)resourceManager.GetObject("Tools_Icon"); } }
		internal static Bitmap Settings_Icon { get { return (Bitmap)resourceManager.GetObject("Settings_Icon"); } }
		internal static Bitmap Footer_Sml { get { return (Bitmap)resourceManager.GetObject("Footer_Sml"); } }
	}
}
