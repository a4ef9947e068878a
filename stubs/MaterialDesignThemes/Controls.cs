// Small stand-in for the MaterialDesignThemes library, written for this project.
// Badged (content with a corner badge), PackIcon (a few icons drawn from geometry made up here)
// and the HintAssist.Hint attached property (stored only; nothing draws it).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Only the Badge property exists in this stub, while the library's Badged also offers
    /// placement and colour properties such as BadgePlacementMode and BadgeBackground.
    /// </summary>
    public class Badged : ContentControl
    {
        static Badged()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Badged), new FrameworkPropertyMetadata(typeof(Badged)));
        }

        /// <summary>Shown at the top right corner of the content; hidden while null.</summary>
        public static readonly DependencyProperty BadgeProperty = DependencyProperty.Register(
            nameof(Badge), typeof(object), typeof(Badged), new PropertyMetadata(null));

        public object Badge
        {
            get => GetValue(BadgeProperty);
            set => SetValue(BadgeProperty, value);
        }
    }

    /// <summary>The icon kinds UICore names.</summary>
    public enum PackIconKind
    {
        /// <summary>
        /// This stub has three kinds, while the library's enum has thousands; GeometryOf draws
        /// Account from its path and gives Cog and Settings the same gear made by MakeGear.
        /// </summary>
        Account,
        Cog,
        Settings,
    }

    public class PackIcon : Control
    {
        private static readonly DependencyPropertyKey DataPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Data), typeof(Geometry), typeof(PackIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty DataProperty = DataPropertyKey.DependencyProperty;

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(PackIconKind.Account, (d, e) => ((PackIcon)d).SetValue(DataPropertyKey, GeometryOf((PackIconKind)e.NewValue))));

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIcon()
        {
            SetValue(DataPropertyKey, GeometryOf(Kind));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>The outline of Kind in a 24x24 box.</summary>
        public Geometry Data => (Geometry)GetValue(DataProperty);

        private static readonly Geometry AccountGeometry = Freeze(Geometry.Parse(
            "M8,8 A4,4 0 1 0 16,8 A4,4 0 1 0 8,8 Z M4,21 C4,16.5 8,14.5 12,14.5 C16,14.5 20,16.5 20,21 Z"));

        private static readonly Geometry GearGeometry = Freeze(MakeGear());

        private static Geometry GeometryOf(PackIconKind kind) => kind == PackIconKind.Account ? AccountGeometry : GearGeometry;

        // A wheel of 8 square teeth with a round hole, centred in the 24x24 box.
        private static Geometry MakeGear()
        {
            var outline = new StreamGeometry();
            using (var ctx = outline.Open())
            {
                const int teeth = 8;
                for (int i = 0; i < teeth * 4; i++)
                {
                    double angle = (i - 0.5) * Math.PI * 2 / (teeth * 4);
                    double radius = (i % 4) < 2 ? 11 : 8;
                    var p = new Point(12 + radius * Math.Cos(angle), 12 + radius * Math.Sin(angle));
                    if (i == 0) ctx.BeginFigure(p, true, true); else ctx.LineTo(p, true, false);
                }
            }
            var hole = new EllipseGeometry(new Point(12, 12), 3.5, 3.5);
            return new CombinedGeometry(GeometryCombineMode.Exclude, outline, hole);
        }

        private static Geometry Freeze(Geometry g)
        {
            g.Freeze();
            return g;
        }
    }

    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }
}
