namespace RalteNor.Properties
{
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
	{
		private static System.Resources.ResourceManager resourceMan;
		private static System.Globalization.CultureInfo resourceCulture;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new System.Resources.ResourceManager("RalteNor.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}
		internal static System.Drawing.Bitmap active
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("active", resourceCulture); }
		}
		internal static System.Drawing.Bitmap Check
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Check", resourceCulture); }
		}
		internal static System.Drawing.Bitmap checkmark
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("checkmark", resourceCulture); }
		}
		internal static System.Drawing.Bitmap disable
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("disable", resourceCulture); }
		}
		internal static System.Drawing.Bitmap Disk
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Disk", resourceCulture); }
		}
		internal static System.Drawing.Bitmap DiskFail
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("DiskFail", resourceCulture); }
		}
		internal static System.Drawing.Bitmap enable
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("enable", resourceCulture); }
		}
		internal static System.Drawing.Bitmap Green
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Green", resourceCulture); }
		}
		internal static System.Drawing.Bitmap nsm_16
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("nsm_16", resourceCulture); }
		}
		internal static System.Drawing.Bitmap nsm_32
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("nsm_32", resourceCulture); }
		}
		internal static System.Drawing.Icon path_management
		{
			get { return (System.Drawing.Icon)ResourceManager.GetObject("path_management", resourceCulture); }
		}
		internal static System.Drawing.Bitmap Red
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Red", resourceCulture); }
		}
		internal static System.Drawing.Bitmap sanboot
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("sanboot", resourceCulture); }
		}
		internal static System.Drawing.Bitmap sandisk1
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("sandisk1", resourceCulture); }
		}
		internal static System.Drawing.Bitmap sandisk11
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("sandisk11", resourceCulture); }
		}
		internal static System.Drawing.Bitmap StatusError
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("StatusError", resourceCulture); }
		}
		internal static System.Drawing.Bitmap StatusInformation
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("StatusInformation", resourceCulture); }
		}
		internal static System.Drawing.Bitmap StatusWarning
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("StatusWarning", resourceCulture); }
		}
		internal static System.Drawing.Bitmap SystemManagerLarge
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("SystemManagerLarge", resourceCulture); }
		}
		internal static System.Drawing.Bitmap vdisk
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("vdisk", resourceCulture); }
		}
		internal static System.Drawing.Bitmap Yellow
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Yellow", resourceCulture); }
		}
		internal Resources()
		{
		}
	}
}
