/*
 * Holds the Xamarin Insights API key as a compile-time constant.
 */
namespace Velbera.Droid
{
    class XamarinInsights
    {
        public const string ApiKey = "YOUR_XAMARIN_INSIGHTS_API_KEY";
    }
}
