/*
 * Builds the About window, setting its icon from an embedded bitmap before the XAML loads, and
 * exposes two strings for binding: the application name with the product version, and a version
 * description with the assembly version. Both versions come from the assembly that holds this
 * class, one from its file version resource and one from its assembly name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using NationalInstruments.Internal.Media;

namespace NationalInstruments.Devmon
{
    /// <summary>
    /// Displays information about the Device Monitor.
    /// </summary>
    public partial class AboutView : CustomWindow
    {
        public AboutView()
        {
            Icon = MediaManager.GetBitmapSourceFromBitmap(NationalInstruments.Devmon.Resources.ApplicationIcon);
            InitializeComponent();
        }

        #region public properties

        public String ApplicationName
        {
            get
            {
                return String.Format(StringLibrary.ApplicationVersionFormat, StringLibrary.ApplicationName, ProductVersion);
            }
        }

        public String VersionDescription
        {
            get
            {
                return String.Format(StringLibrary.VersionDescription, AssemblyVersion);
            }
        }

        #endregion

        #region private properties

        private String ProductVersion
        {
            get
            {
                // Reads the product version from the version resource of the assembly's file on
                // disk, which can differ from the assembly version returned by AssemblyVersion.
                return FileVersionInfo.GetVersionInfo(Assembly.Location).ProductVersion;
            }
        }

        private String AssemblyVersion
        {
            get
            {
                return Assembly.GetName().Version.ToString();
            }
        }

        private Assembly Assembly
        {
            get
            {
                return typeof(AboutView).Assembly; 
            }
        }

        #endregion
    }
}
