using MaterialDesignThemes.Wpf.Converters;
using System.Windows;
using System.Windows.Data;

namespace UICore.Wpf.Converters
{
    /// <summary>
    /// Converts a bool to a Visibility
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        /// <summary>
        /// Creates Booleanto visibility converter
        /// </summary>
        public BooleanToVisibilityConverter()
            : this(Visibility.Visible, Visibility.Collapsed)
        { }

        /// <summary>
        /// Creates Booleanto visibility converter
        /// </summary>
        public BooleanToVisibilityConverter(Visibility trueValue, Visibility falseValue)
            : base(trueValue, falseValue)
        { }
    }
}
