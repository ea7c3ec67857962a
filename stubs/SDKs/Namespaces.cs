// Stand-ins for SDK namespaces that files only name in a `using` and never call:
// Facebook.Unity (the Facebook SDK for Unity) and UM (a mobile plug-in kit). A namespace exists
// only with a type in it, so each holds one empty marker class.
namespace Facebook.Unity
{
	internal static class NamespaceMarker
	{
	}
}

namespace UM
{
	internal static class NamespaceMarker
	{
	}
}
