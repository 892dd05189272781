// Stand-in for the Silverlight runtime: namespaces the game's files import but use nothing from.
namespace System.Windows.Ink
{
	internal static class InkNamespace
	{
	}
}

namespace System.Windows.Documents
{
	internal static class DocumentsNamespace
	{
	}
}

namespace System.Windows.Automation
{
	internal static class AutomationNamespace
	{
	}
}

namespace System.Windows.Resources
{
	internal static class ResourcesNamespace
	{
	}
}

namespace System.Windows.Media.Effects
{
	internal static class EffectsNamespace
	{
	}
}
