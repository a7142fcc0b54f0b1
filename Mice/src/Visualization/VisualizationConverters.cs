using Mice.Types;

namespace Mice.Visualization
{
    // The three keep their state as Base64 XML text (ToString / FromString).
    internal class ColorMapConverter : StringBackedConverter
    {
        protected override object FromString(string s) => ColorMap.FromString(s);
    }

    internal class OpacityFunctionConverter : StringBackedConverter
    {
        protected override object FromString(string s) => OpacityFunction.FromString(s);
    }

    internal class VisualizationSettingsConverter : StringBackedConverter
    {
        protected override object FromString(string s) => VisualizationSettings.FromString(s);
    }
}
