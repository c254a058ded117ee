using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Galrodor
{
	/// <summary>
	/// Fills image lists from pictures embedded in the program.
	/// </summary>
	public class Imagelist
	{
		/// <summary>
		/// Appends the picture embedded under the manifest name, so the order of the calls sets
		/// the indexes. A missing name throws.
		/// </summary>
		public static void AddEmbeddedResource(string sResourceName, ImageList ilTarget)
		{
			Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName);
			if (s == null)
			{
				throw new ArgumentException("No embedded resource " + sResourceName);
			}
			using (Image img = Image.FromStream(s))
			{
				ilTarget.Images.Add(new Bitmap(img));
			}
			s.Close();
		}
	}
}
