/*
 * Registers a WPF attached boolean property whose default comes from
 * SharedCommon.IsBidirectionalLanguage, with a setter that takes text and stores the parsed
 * boolean.
 */
using System.Windows;

namespace MitaLia
{
    public class MyCustomPropertyCollection
    {
        /// <summary>
        /// The default is read once, when this class is initialized, so later changes to
        /// SharedCommon.IsBidirectionalLanguage don't alter it.
        /// </summary>
        public static readonly DependencyProperty IsBidirectionalLanguage = DependencyProperty.RegisterAttached(
            "IsBidirectionalLanguage",
            typeof(bool),
            typeof(MyCustomPropertyCollection),
            new FrameworkPropertyMetadata(SharedCommon.IsBidirectionalLanguage));

        public static void SetIsBidirectionalLanguage(UIElement element, string value)
        {
            // Null, empty or unparsable text stores false instead of throwing; parsing ignores
            // case, so "TRUE" stores true.
            element.SetValue(IsBidirectionalLanguage, bool.TryParse(value, out bool parsed) && parsed);
        }
        public static bool GetIsBidirectionalLanguage(UIElement element)
        {
            return (bool)element.GetValue(IsBidirectionalLanguage);
        }
    }
}
