/*
 * Turns exceptions into user-facing messages looked up by resource key through
 * Application.Current.FindResourceSafe. GetFriendlyError picks a handler by the exception's
 * runtime type. Web failures map by status and API server failures by response content. API and
 * RPC errors are mapped by searching their message text for known English and Chinese server
 * phrases. Unrecognized API and RPC text, and any other exception type, pass through as the raw
 * message.
 */
using Common.Exceptions;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Net;
using System.Windows;

namespace UICore.Wpf.Internals
{
    static class ExceptionsHelper
    {
        /// <summary>
        /// Switch cases are tested top to bottom and the first matching type wins, so an exception
        /// matching an earlier case never reaches a later one.
        /// </summary>
        public static string GetFriendlyError(this Exception exception)
        {
            switch (exception)
            {
                case WebException webException:
                    return GetWebExceptionFriendlyError(webException);

                case FenrinixApiException fenrinixApiException: 
                    return GetFenrinixApiExceptionFriendlyError(fenrinixApiException);

                case FenrinixApiServerException fenrinixApiServerException:
                    return GetFenrinixApiServerExceptionFriendlyError(fenrinixApiServerException);

                case RpcInvokeExtensionException rpcInvokeExtensionException:
                    return GetRpcInvokeExtensionException(rpcInvokeExtensionException);

                default: return exception.Message;
            }
        }

        private static string GetWebExceptionFriendlyError(WebException exception)
        {
            switch (exception.Status)
            {
                // Only a timeout gets its own message. Every other status, including connection
                // and protocol failures, maps to the generic request error.
                case WebExceptionStatus.Timeout:
                    return (string)Application.Current.FindResourceSafe("Request_TimeOut");

                default: return (string)Application.Current.FindResourceSafe("Request_Error");
            }
        }

        /// <summary>
        /// Checks run in order and the first matching phrase decides. Contains is ordinal and
        /// case-sensitive, so "wrong password" in lower case falls through. Each group pairs the
        /// English and Chinese forms of one server message.
        /// </summary>
        private static string GetFenrinixApiExceptionFriendlyError(FenrinixApiException exception)
        {
            if (exception.Message.Contains("Verification code invalid or does not exist, please reacquire")
                ||
                exception.Message.Contains("验证码失效或不存在，请重新获取"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Wrong_Ver_Code");
            }
            // A message holding both "Wrong password" and "Account does not exist" maps to the
            // password message, because this check comes first.
            if (
                exception.Message.Contains("Wrong password")
                ||
                exception.Message.Contains("密码错误")
                ||
                exception.Message.Contains("Password is error"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Wrong_Pass_Word");
            }
            if (exception.Message.Contains("Account does not exist")
                ||
                exception.Message.Contains("手机号在该平台不存在")
                ||
                exception.Message.Contains("The phone number does not exist on this platform"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Acount_Not_Exist");
            }
            if (exception.Message.Contains("Phone number format error")
                ||
                exception.Message.Contains("手机号格式错误"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Acount_Phone_Number_Format_Error");
            }
            if (exception.Message.Contains("Token verification failed"))
            {
                return (string)Application.Current.FindResourceSafe("API_Token_Error");
            }
            if (exception.Message.Contains("The email address does not exist on this platform")
                ||
                exception.Message.Contains("邮箱在该平台不存在"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Acount_Email_Error");
            }
            if (exception.Message.Contains("Email format error")
                  ||
                  exception.Message.Contains("邮箱格式错误"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Acount_Email_Format_Error");
            }

            // When no known phrase is found, the server's own text is shown unchanged.
            return exception.Message;
        }

        private static string GetFenrinixApiServerExceptionFriendlyError(FenrinixApiServerException exception)
        {
            // A null Content counts as no match. Only this one server error text gets the
            // captcha-send message; any other content gets the generic API error, so raw server
            // content is never shown.
            if (exception.Content?.Contains("未定义数组索引: platformId") ?? false)
            {
                return (string)Application.Current.FindResourceSafe("Login_Captcha_Send_Error");
            }
            return (string)Application.Current.FindResourceSafe("API_Error");
        }

        /// <summary>
        /// Uses the same phrase groups as the API handler, applied to ErrorMessage, plus two device
        /// checks at the end. The shared groups are written out in both handlers, so a phrase added
        /// to one is not recognized by the other.
        /// </summary>
        private static string GetRpcInvokeExtensionException(RpcInvokeExtensionException exception)
        {
            if (exception.ErrorMessage.Contains("Verification code invalid or does not exist, please reacquire")
                ||
                exception.ErrorMessage.Contains("验证码失效或不存在，请重新获取"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Wrong_Ver_Code");
            }
            if (
                exception.ErrorMessage.Contains("Wrong password")
                ||
                exception.ErrorMessage.Contains("密码错误")
                ||
                exception.ErrorMessage.Contains("Password is error"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Wrong_Pass_Word");
            }
            if (exception.ErrorMessage.Contains("Account does not exist")
                ||
                exception.ErrorMessage.Contains("手机号在该平台不存在")
                ||
                exception.ErrorMessage.Contains("The phone number does not exist on this platform"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Acount_Not_Exist");
            }
            if (exception.ErrorMessage.Contains("Phone number format error")
                ||
                exception.ErrorMessage.Contains("手机号格式错误"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Acount_Phone_Number_Format_Error");
            }
            if (exception.ErrorMessage.Contains("Token verification failed"))
            {
                return (string)Application.Current.FindResourceSafe("API_Token_Error");
            }
            if (exception.ErrorMessage.Contains("The email address does not exist on this platform")
                ||
                exception.ErrorMessage.Contains("邮箱在该平台不存在"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Acount_Email_Error");
            }
            if (exception.ErrorMessage.Contains("Email format error")
                  ||
                  exception.ErrorMessage.Contains("邮箱格式错误"))
            {
                return (string)Application.Current.FindResourceSafe("Login_Acount_Email_Format_Error");
            }

            // Device checks run only after every login phrase misses, so a message matching both
            // kinds maps to the login message.
            if (exception.ErrorMessage.Contains("Device communication password is wrong"))
            {
                return (string)Application.Current.FindResourceSafe("Error_Device_Pass_Wrong");
            }

            if (exception.ErrorMessage.Contains("Device SN verification failed"))
            {
                return (string)Application.Current.FindResourceSafe("Error_SN_Verification_Failed");
            }


            // Unmatched text is returned as the raw ErrorMessage.
            return exception.ErrorMessage;
        }
    }
}
