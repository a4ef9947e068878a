using System.Windows;

namespace UICore.Wpf.Controls.Dialogs
{
    /// <summary>
    /// 基于<see cref="BasePopupControl"/>的进度对话框
    /// </summary>
    public partial class ProgressDialog
    {
        /// <summary>
        /// <see cref="ProgressDialog"/>的构造函数
        /// </summary>
        public ProgressDialog()
        {
            // All behaviour comes from BasePopupControl; the XAML declares no content.
            InitializeComponent();
        }
    }
}
