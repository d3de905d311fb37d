using System.Windows;

// The theme styles of CustomWindow and TrayWindow stand in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
