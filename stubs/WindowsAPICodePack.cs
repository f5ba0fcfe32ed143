// Stand-in for the Windows API Code Pack's dialogs namespace, which no package source here serves.
// addimages.xaml.cs imports the namespace but calls nothing from it, so it declares no types.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
}
