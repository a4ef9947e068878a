using UICore.Events;

namespace UICore.Wpf.Abstractions
{
    /// <summary>
    /// A component that redraws its texts when LocationManager reports a language change.
    /// </summary>
    public interface IChangeLang
    {
        void ChangeLang(SettingChangedEventArgs e);
    }
}
