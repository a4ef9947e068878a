namespace UICore.Wpf.Controls
{
    /// <summary>
    /// Handler of DataGridPager.LoadPage.
    /// </summary>
    public delegate void LoadPageEventArgsHandler(object sender, LoadPageEventArgs e);
}
