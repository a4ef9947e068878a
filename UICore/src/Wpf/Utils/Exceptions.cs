/*
 * Builds localized exceptions and error texts from application resources. Throw looks up the
 * format template and each argument as resource keys through TryFindResourceSafe, falling back to
 * the raw key or value. It returns the exception for the caller to throw. GetErrorMessage maps
 * exception types and RPC states to resource messages.
 */
using Common.Exceptions;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;

namespace UICore.Wpf.Utils
{
    public static class Exceptions
    {
        public static Exception Throw(string formatTemplateResource, params object[] values)
        {
            return Throw(formatTemplateResource, null, values);
        }

        public static Exception Throw(string formatTemplateResource, Exception innerException, params object[] values)
        {
            // Example: if Err_X resolves to "Failed {0} {1}" and Key_A resolves to "disk", then
            // values ("Key_A", 5) give "Failed disk 5"; an unknown key is used as its own text.
            Application.Current.TryFindResourceSafe(formatTemplateResource, out object template, formatTemplateResource);
            var innerValues = values.Select(i =>
            {
                Application.Current.TryFindResourceSafe(i, out object found, i);
                return found;
            });
            // A template that is found but is not a string falls back to the key text, and
            // string.Format throws FormatException when the template uses more placeholders than
            // there are values.
            return new Exception(string.Format((template as string) ?? formatTemplateResource, innerValues.ToArray()), innerException);
        }

        public static string GetErrorMessage(Exception ex)
        {
            string message;
            if (ex is TaskCanceledException)
            {
                message = Application.Current.FindResourceSafe<string>("Msg_Timeout");
            }
            else if (ex is RpcInvokeExtensionException)
            {
                RpcInvokeExtensionException RpcInvokeExtensionException = (RpcInvokeExtensionException)ex;
                int state = RpcInvokeExtensionException.State;
                switch (state)
                {
                    case Common.GlobalConstant.RPC_COMMAND_FAILS:
                        message = Application.Current.FindResourceSafe<string>("Msg_Operation_Failed");
                        break;
                    case Common.GlobalConstant.RPC_COMMAND_FAILS_PORT_EXIST:
                        message = Application.Current.FindResourceSafe<string>("Local_Create_Info_portexist");
                        break;
                    case Common.GlobalConstant.RPC_COMMAND_FAILS_DEVICE_COMM:
                        message = Application.Current.FindResourceSafe<string>("Msg_Device_Comm_Failed");
                        break;
                    case Common.GlobalConstant.RPC_COMMAND_FAILS_DEVICE_TIMEOUT:
                        message = Application.Current.FindResourceSafe<string>("Msg_Device_Timeout");
                        break;
                    case Common.GlobalConstant.RPC_COMMAND_FAILS_DEVICE_NOTFOUND:
                        message = Application.Current.FindResourceSafe<string>("Msg_Device_Notfound");
                        break;
                    default:
                        // States without a mapping give text such as "Error code 42" for State 42.
                        message = string.Format("Error code {0}", RpcInvokeExtensionException.State);
                        break;
                }
            }
            else
            {
                // Any other exception passes its Message through unchanged.
                message = ex.Message;
            }

            return message;
        }
    }
}
