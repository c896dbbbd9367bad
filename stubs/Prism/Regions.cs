// Placeholder: helper for issue 7 owns and replaces this file (Prism.Regions stand-in).
namespace Prism.Unity
{
    internal static partial class PrismInitializer
    {
    }
}
