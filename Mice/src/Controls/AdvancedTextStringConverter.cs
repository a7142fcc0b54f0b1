using Mice.Types;

namespace Mice.Controls
{
    internal class AdvancedTextStringConverter : StringBackedConverter
    {
        protected override object FromString(string s) => new AdvancedTextString(s);
    }
}
