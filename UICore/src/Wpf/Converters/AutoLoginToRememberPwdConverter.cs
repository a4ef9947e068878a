/*
 * Turns a remember-password flag and an auto-login flag into one bool, and splits a toggle of that
 * bool back into both flags. Convert caches the auto-login input in a field that ConvertBack
 * reads, so ConvertBack assumes Convert already ran on the same instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using UICore.Wpf.Domain;

namespace UICore.Wpf.Converters
{
    /// <summary>
    /// 自动登录记住密码切换转换器
    /// </summary>
    public class AutoLoginToRememberPwdConverter : IMultiValueConverter
    {
        bool _autoLogin;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool entry in either slot counts as false.
            bool remember = (values[0] as bool?) == true;//交互记住密码
            _autoLogin = (values[1] as bool?)== true;//交互自动登录
            var isEnable = true;
            // When auto-login is on the result is true. Otherwise it follows the remember flag,
            // e.g. (false, true) gives true and (false, false) gives false.
            if (_autoLogin)
            {
                isEnable =  true;
            }
            else
            {
                isEnable =  remember;
            }
            return isEnable;
        }
        /// <summary>
        /// 强制更改记住密码状态
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Checking keeps the cached auto-login value, while unchecking clears both remember
            // and auto-login.
            if ((bool)value)
            {
                return new object[]
                {
                    true, _autoLogin
                };
            }
            else
            {
                return new object[]
                {
                    false, false
                };
            }
        }
    }
}
