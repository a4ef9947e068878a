#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;

namespace Common.Rpc.Grpc.Device {
  /// <summary>
  /// 设备配置
  /// </summary>
  public static partial class CloudDeviceCommand
  {
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      #endif
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    static readonly string __ServiceName = "Device.CloudDeviceCommand";

    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.VsPortChannelRequest> __Marshaller_Device_VsPortChannelRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.VsPortChannelRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Command.CommandResult> __Marshaller_Command_CommandResult = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Command.CommandResult.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.AddSingleVsPortChannelRequest> __Marshaller_Device_AddSingleVsPortChannelRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.AddSingleVsPortChannelRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest> __Marshaller_Device_CheckSingelVsPortCreatedRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest> __Marshaller_Device_GetSingelVsPortRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest> __Marshaller_Device_DeleteVsPortChannelByNamesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest> __Marshaller_Device_QueryVsPortsByPageRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest> __Marshaller_Device_QueryVsPortsBySnRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.ResetCounterRequest> __Marshaller_Device_ResetCounterRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.ResetCounterRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest> __Marshaller_Device_SetGlobalChannelParamsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest.Parser));
    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest> __Marshaller_Device_CloudApi_GetAllDeviceListRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest> __Marshaller_Device_CloudApi_GetAllProjectsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest> __Marshaller_Device_CloudApi_GetAllDevGroupsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest> __Marshaller_Device_CloudApi_GetDeviceTemplRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest> __Marshaller_Device_CloudApi_GetTransGroupRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest> __Marshaller_Device_CloudApi_AddTransGroupRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.AddDeviceRequest> __Marshaller_Device_AddDeviceRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.AddDeviceRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest> __Marshaller_Device_GetEditDevicePollingStatusRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.LoadDevByPageRequest> __Marshaller_Device_LoadDevByPageRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.LoadDevByPageRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.LoadDevSPRequest> __Marshaller_Device_LoadDevSPRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.LoadDevSPRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest> __Marshaller_Device_GetDevicePollingStatusRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest> __Marshaller_Device_LoadGroupByPageRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest> __Marshaller_Device_CheckDeviceTemplateSerialProtocolRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest> __Marshaller_Device_CheckIsTransProtocolRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest> __Marshaller_Device_CheckDeviceHasTemplateRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest> __Marshaller_Device_CheckDeviceRegisterRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest.Parser));
    static readonly grpc::Marshaller<global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest> __Marshaller_Device_SetSerial2SerialDeviceSettingRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest.Parser));

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.VsPortChannelRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_AddVsPortChannel = new grpc::Method<global::Common.Rpc.Grpc.Device.VsPortChannelRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "AddVsPortChannel",
        __Marshaller_Device_VsPortChannelRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.AddSingleVsPortChannelRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_AddSingleVsPortChannel = new grpc::Method<global::Common.Rpc.Grpc.Device.AddSingleVsPortChannelRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.DuplexStreaming,
        __ServiceName,
        "AddSingleVsPortChannel",
        __Marshaller_Device_AddSingleVsPortChannelRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CheckSingelVsPortCreated = new grpc::Method<global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CheckSingelVsPortCreated",
        __Marshaller_Device_CheckSingelVsPortCreatedRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_GetSingelVsPort = new grpc::Method<global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSingelVsPort",
        __Marshaller_Device_GetSingelVsPortRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_DeleteVsPortChannelByNames = new grpc::Method<global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteVsPortChannelByNames",
        __Marshaller_Device_DeleteVsPortChannelByNamesRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_QueryVsPortsByPage = new grpc::Method<global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "QueryVsPortsByPage",
        __Marshaller_Device_QueryVsPortsByPageRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_QueryVsPortsBySn = new grpc::Method<global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "QueryVsPortsBySn",
        __Marshaller_Device_QueryVsPortsBySnRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.ResetCounterRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_ResetCounter = new grpc::Method<global::Common.Rpc.Grpc.Device.ResetCounterRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ResetCounter",
        __Marshaller_Device_ResetCounterRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_SetGlobalChannelParams = new grpc::Method<global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetGlobalChannelParams",
        __Marshaller_Device_SetGlobalChannelParamsRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Common.Rpc.Grpc.Command.CommandResult> __Method_GetGlobalChannelParams = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetGlobalChannelParams",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CloudApi_GetAllDeviceList = new grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CloudApi_GetAllDeviceList",
        __Marshaller_Device_CloudApi_GetAllDeviceListRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CloudApi_GetAllProjects = new grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CloudApi_GetAllProjects",
        __Marshaller_Device_CloudApi_GetAllProjectsRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CloudApi_GetAllDevGroups = new grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CloudApi_GetAllDevGroups",
        __Marshaller_Device_CloudApi_GetAllDevGroupsRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CloudApi_GetDeviceTempl = new grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CloudApi_GetDeviceTempl",
        __Marshaller_Device_CloudApi_GetDeviceTemplRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CloudApi_GetTransGroup = new grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CloudApi_GetTransGroup",
        __Marshaller_Device_CloudApi_GetTransGroupRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CloudApi_AddTransGroup = new grpc::Method<global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CloudApi_AddTransGroup",
        __Marshaller_Device_CloudApi_AddTransGroupRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.AddDeviceRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_AddDevice = new grpc::Method<global::Common.Rpc.Grpc.Device.AddDeviceRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "AddDevice",
        __Marshaller_Device_AddDeviceRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_GetEditDevicePollingStatus = new grpc::Method<global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetEditDevicePollingStatus",
        __Marshaller_Device_GetEditDevicePollingStatusRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.LoadDevByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_LoadDevByPage = new grpc::Method<global::Common.Rpc.Grpc.Device.LoadDevByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "LoadDevByPage",
        __Marshaller_Device_LoadDevByPageRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.LoadDevSPRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_LoadDevSP = new grpc::Method<global::Common.Rpc.Grpc.Device.LoadDevSPRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "LoadDevSP",
        __Marshaller_Device_LoadDevSPRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_GetDevicePollingStatus = new grpc::Method<global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetDevicePollingStatus",
        __Marshaller_Device_GetDevicePollingStatusRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_LoadGroupByPage = new grpc::Method<global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "LoadGroupByPage",
        __Marshaller_Device_LoadGroupByPageRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CheckDeviceTemplateSerialProtocol = new grpc::Method<global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CheckDeviceTemplateSerialProtocol",
        __Marshaller_Device_CheckDeviceTemplateSerialProtocolRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CheckIsTransProtocol = new grpc::Method<global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CheckIsTransProtocol",
        __Marshaller_Device_CheckIsTransProtocolRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CheckDeviceHasTemplate = new grpc::Method<global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CheckDeviceHasTemplate",
        __Marshaller_Device_CheckDeviceHasTemplateRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_CheckDeviceRegister = new grpc::Method<global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CheckDeviceRegister",
        __Marshaller_Device_CheckDeviceRegisterRequest,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Common.Rpc.Grpc.Command.CommandResult> __Method_GetSerial2SerialDeviceSetting = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSerial2SerialDeviceSetting",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_Command_CommandResult);

    static readonly grpc::Method<global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest, global::Common.Rpc.Grpc.Command.CommandResult> __Method_SetSerial2SerialDeviceSetting = new grpc::Method<global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest, global::Common.Rpc.Grpc.Command.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetSerial2SerialDeviceSetting",
        __Marshaller_Device_SetSerial2SerialDeviceSettingRequest,
        __Marshaller_Command_CommandResult);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::Common.Rpc.Grpc.Device.DeviceReflection.Descriptor.Services[1]; }
    }

    /// <summary>Base class for server-side implementations of CloudDeviceCommand</summary>
    [grpc::BindServiceMethod(typeof(CloudDeviceCommand), "BindService")]
    public abstract partial class CloudDeviceCommandBase
    {
      /// <summary>
      /// 添加VS通道
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> AddVsPortChannel(global::Common.Rpc.Grpc.Device.VsPortChannelRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 增加单通道VS端口
      /// </summary>
      /// <param name="requestStream">Used for reading requests from the client.</param>
      /// <param name="responseStream">Used for sending responses back to the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>A task indicating completion of the handler.</returns>
      public virtual global::System.Threading.Tasks.Task AddSingleVsPortChannel(grpc::IAsyncStreamReader<global::Common.Rpc.Grpc.Device.AddSingleVsPortChannelRequest> requestStream, grpc::IServerStreamWriter<global::Common.Rpc.Grpc.Command.CommandResult> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 检查单通道VS端口创建结果
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CheckSingelVsPortCreated(global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 获取指定VS端口通道设置。 不指定id参数获取全部。
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> GetSingelVsPort(global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 删除VS通道 根据通道名称
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> DeleteVsPortChannelByNames(global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> QueryVsPortsByPage(global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> QueryVsPortsBySn(global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 重置指定VS端口计数
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> ResetCounter(global::Common.Rpc.Grpc.Device.ResetCounterRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 设置全局VS通道设置
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> SetGlobalChannelParams(global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 获取全局VS通道设置
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> GetGlobalChannelParams(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// //云端API
      /// 获取所有设备列表
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllDeviceList(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 获取所有项目列表
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllProjects(global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 获取所有设备分组
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllDevGroups(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 获取设备模板
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetDeviceTempl(global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 获取透传组信息
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetTransGroup(global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 添加透传组
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_AddTransGroup(global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 添加设备
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> AddDevice(global::Common.Rpc.Grpc.Device.AddDeviceRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> GetEditDevicePollingStatus(global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 根据分页加载设备
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> LoadDevByPage(global::Common.Rpc.Grpc.Device.LoadDevByPageRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 后台数据通道
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> LoadDevSP(global::Common.Rpc.Grpc.Device.LoadDevSPRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> GetDevicePollingStatus(global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 根据分页加载组
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> LoadGroupByPage(global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 检查设备模板是否串口协议
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceTemplateSerialProtocol(global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 检查是否透传协议
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CheckIsTransProtocol(global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 检查设备有没有模板
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceHasTemplate(global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 检查设备是否注册
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceRegister(global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 获取串口服务器配置
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> GetSerial2SerialDeviceSetting(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// 设定串口服务器配置
      /// </summary>
      /// <param name="request">The request received from the client.</param>
      /// <param name="context">The context of the server-side call handler being invoked.</param>
      /// <returns>The response to send back to the client (wrapped by a task).</returns>
      public virtual global::System.Threading.Tasks.Task<global::Common.Rpc.Grpc.Command.CommandResult> SetSerial2SerialDeviceSetting(global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

    /// <summary>Client for CloudDeviceCommand</summary>
    public partial class CloudDeviceCommandClient : grpc::ClientBase<CloudDeviceCommandClient>
    {
      /// <summary>Creates a new client for CloudDeviceCommand</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public CloudDeviceCommandClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for CloudDeviceCommand that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public CloudDeviceCommandClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected CloudDeviceCommandClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected CloudDeviceCommandClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// 添加VS通道
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult AddVsPortChannel(global::Common.Rpc.Grpc.Device.VsPortChannelRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return AddVsPortChannel(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 添加VS通道
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult AddVsPortChannel(global::Common.Rpc.Grpc.Device.VsPortChannelRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_AddVsPortChannel, null, options, request);
      }
      /// <summary>
      /// 添加VS通道
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> AddVsPortChannelAsync(global::Common.Rpc.Grpc.Device.VsPortChannelRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return AddVsPortChannelAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 添加VS通道
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> AddVsPortChannelAsync(global::Common.Rpc.Grpc.Device.VsPortChannelRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_AddVsPortChannel, null, options, request);
      }
      /// <summary>
      /// 增加单通道VS端口
      /// </summary>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncDuplexStreamingCall<global::Common.Rpc.Grpc.Device.AddSingleVsPortChannelRequest, global::Common.Rpc.Grpc.Command.CommandResult> AddSingleVsPortChannel(grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return AddSingleVsPortChannel(new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 增加单通道VS端口
      /// </summary>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncDuplexStreamingCall<global::Common.Rpc.Grpc.Device.AddSingleVsPortChannelRequest, global::Common.Rpc.Grpc.Command.CommandResult> AddSingleVsPortChannel(grpc::CallOptions options)
      {
        return CallInvoker.AsyncDuplexStreamingCall(__Method_AddSingleVsPortChannel, null, options);
      }
      /// <summary>
      /// 检查单通道VS端口创建结果
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckSingelVsPortCreated(global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckSingelVsPortCreated(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查单通道VS端口创建结果
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckSingelVsPortCreated(global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CheckSingelVsPortCreated, null, options, request);
      }
      /// <summary>
      /// 检查单通道VS端口创建结果
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckSingelVsPortCreatedAsync(global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckSingelVsPortCreatedAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查单通道VS端口创建结果
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckSingelVsPortCreatedAsync(global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CheckSingelVsPortCreated, null, options, request);
      }
      /// <summary>
      /// 获取指定VS端口通道设置。 不指定id参数获取全部。
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetSingelVsPort(global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSingelVsPort(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取指定VS端口通道设置。 不指定id参数获取全部。
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetSingelVsPort(global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetSingelVsPort, null, options, request);
      }
      /// <summary>
      /// 获取指定VS端口通道设置。 不指定id参数获取全部。
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetSingelVsPortAsync(global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSingelVsPortAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取指定VS端口通道设置。 不指定id参数获取全部。
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetSingelVsPortAsync(global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetSingelVsPort, null, options, request);
      }
      /// <summary>
      /// 删除VS通道 根据通道名称
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult DeleteVsPortChannelByNames(global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return DeleteVsPortChannelByNames(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 删除VS通道 根据通道名称
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult DeleteVsPortChannelByNames(global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_DeleteVsPortChannelByNames, null, options, request);
      }
      /// <summary>
      /// 删除VS通道 根据通道名称
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> DeleteVsPortChannelByNamesAsync(global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return DeleteVsPortChannelByNamesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 删除VS通道 根据通道名称
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> DeleteVsPortChannelByNamesAsync(global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_DeleteVsPortChannelByNames, null, options, request);
      }
      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult QueryVsPortsByPage(global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return QueryVsPortsByPage(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult QueryVsPortsByPage(global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_QueryVsPortsByPage, null, options, request);
      }
      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> QueryVsPortsByPageAsync(global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return QueryVsPortsByPageAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> QueryVsPortsByPageAsync(global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_QueryVsPortsByPage, null, options, request);
      }
      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult QueryVsPortsBySn(global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return QueryVsPortsBySn(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult QueryVsPortsBySn(global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_QueryVsPortsBySn, null, options, request);
      }
      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> QueryVsPortsBySnAsync(global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return QueryVsPortsBySnAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 分页查询VS端口 
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> QueryVsPortsBySnAsync(global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_QueryVsPortsBySn, null, options, request);
      }
      /// <summary>
      /// 重置指定VS端口计数
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult ResetCounter(global::Common.Rpc.Grpc.Device.ResetCounterRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ResetCounter(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 重置指定VS端口计数
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult ResetCounter(global::Common.Rpc.Grpc.Device.ResetCounterRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ResetCounter, null, options, request);
      }
      /// <summary>
      /// 重置指定VS端口计数
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> ResetCounterAsync(global::Common.Rpc.Grpc.Device.ResetCounterRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ResetCounterAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 重置指定VS端口计数
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> ResetCounterAsync(global::Common.Rpc.Grpc.Device.ResetCounterRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ResetCounter, null, options, request);
      }
      /// <summary>
      /// 设置全局VS通道设置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult SetGlobalChannelParams(global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetGlobalChannelParams(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 设置全局VS通道设置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult SetGlobalChannelParams(global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetGlobalChannelParams, null, options, request);
      }
      /// <summary>
      /// 设置全局VS通道设置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> SetGlobalChannelParamsAsync(global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetGlobalChannelParamsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 设置全局VS通道设置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> SetGlobalChannelParamsAsync(global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetGlobalChannelParams, null, options, request);
      }
      /// <summary>
      /// 获取全局VS通道设置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetGlobalChannelParams(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetGlobalChannelParams(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取全局VS通道设置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetGlobalChannelParams(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetGlobalChannelParams, null, options, request);
      }
      /// <summary>
      /// 获取全局VS通道设置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetGlobalChannelParamsAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetGlobalChannelParamsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取全局VS通道设置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetGlobalChannelParamsAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetGlobalChannelParams, null, options, request);
      }
      /// <summary>
      /// //云端API
      /// 获取所有设备列表
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetAllDeviceList(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetAllDeviceList(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// //云端API
      /// 获取所有设备列表
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetAllDeviceList(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CloudApi_GetAllDeviceList, null, options, request);
      }
      /// <summary>
      /// //云端API
      /// 获取所有设备列表
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllDeviceListAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetAllDeviceListAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// //云端API
      /// 获取所有设备列表
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllDeviceListAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CloudApi_GetAllDeviceList, null, options, request);
      }
      /// <summary>
      /// 获取所有项目列表
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetAllProjects(global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetAllProjects(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取所有项目列表
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetAllProjects(global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CloudApi_GetAllProjects, null, options, request);
      }
      /// <summary>
      /// 获取所有项目列表
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllProjectsAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetAllProjectsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取所有项目列表
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllProjectsAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CloudApi_GetAllProjects, null, options, request);
      }
      /// <summary>
      /// 获取所有设备分组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetAllDevGroups(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetAllDevGroups(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取所有设备分组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetAllDevGroups(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CloudApi_GetAllDevGroups, null, options, request);
      }
      /// <summary>
      /// 获取所有设备分组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllDevGroupsAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetAllDevGroupsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取所有设备分组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetAllDevGroupsAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CloudApi_GetAllDevGroups, null, options, request);
      }
      /// <summary>
      /// 获取设备模板
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetDeviceTempl(global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetDeviceTempl(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取设备模板
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetDeviceTempl(global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CloudApi_GetDeviceTempl, null, options, request);
      }
      /// <summary>
      /// 获取设备模板
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetDeviceTemplAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetDeviceTemplAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取设备模板
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetDeviceTemplAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CloudApi_GetDeviceTempl, null, options, request);
      }
      /// <summary>
      /// 获取透传组信息
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetTransGroup(global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetTransGroup(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取透传组信息
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_GetTransGroup(global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CloudApi_GetTransGroup, null, options, request);
      }
      /// <summary>
      /// 获取透传组信息
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetTransGroupAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_GetTransGroupAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取透传组信息
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_GetTransGroupAsync(global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CloudApi_GetTransGroup, null, options, request);
      }
      /// <summary>
      /// 添加透传组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_AddTransGroup(global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_AddTransGroup(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 添加透传组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CloudApi_AddTransGroup(global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CloudApi_AddTransGroup, null, options, request);
      }
      /// <summary>
      /// 添加透传组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_AddTransGroupAsync(global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CloudApi_AddTransGroupAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 添加透传组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CloudApi_AddTransGroupAsync(global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CloudApi_AddTransGroup, null, options, request);
      }
      /// <summary>
      /// 添加设备
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult AddDevice(global::Common.Rpc.Grpc.Device.AddDeviceRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return AddDevice(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 添加设备
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult AddDevice(global::Common.Rpc.Grpc.Device.AddDeviceRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_AddDevice, null, options, request);
      }
      /// <summary>
      /// 添加设备
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> AddDeviceAsync(global::Common.Rpc.Grpc.Device.AddDeviceRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return AddDeviceAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 添加设备
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> AddDeviceAsync(global::Common.Rpc.Grpc.Device.AddDeviceRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_AddDevice, null, options, request);
      }
      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetEditDevicePollingStatus(global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetEditDevicePollingStatus(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetEditDevicePollingStatus(global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetEditDevicePollingStatus, null, options, request);
      }
      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetEditDevicePollingStatusAsync(global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetEditDevicePollingStatusAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetEditDevicePollingStatusAsync(global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetEditDevicePollingStatus, null, options, request);
      }
      /// <summary>
      /// 根据分页加载设备
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult LoadDevByPage(global::Common.Rpc.Grpc.Device.LoadDevByPageRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return LoadDevByPage(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 根据分页加载设备
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult LoadDevByPage(global::Common.Rpc.Grpc.Device.LoadDevByPageRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_LoadDevByPage, null, options, request);
      }
      /// <summary>
      /// 根据分页加载设备
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> LoadDevByPageAsync(global::Common.Rpc.Grpc.Device.LoadDevByPageRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return LoadDevByPageAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 根据分页加载设备
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> LoadDevByPageAsync(global::Common.Rpc.Grpc.Device.LoadDevByPageRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_LoadDevByPage, null, options, request);
      }
      /// <summary>
      /// 后台数据通道
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult LoadDevSP(global::Common.Rpc.Grpc.Device.LoadDevSPRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return LoadDevSP(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 后台数据通道
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult LoadDevSP(global::Common.Rpc.Grpc.Device.LoadDevSPRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_LoadDevSP, null, options, request);
      }
      /// <summary>
      /// 后台数据通道
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> LoadDevSPAsync(global::Common.Rpc.Grpc.Device.LoadDevSPRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return LoadDevSPAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 后台数据通道
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> LoadDevSPAsync(global::Common.Rpc.Grpc.Device.LoadDevSPRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_LoadDevSP, null, options, request);
      }
      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetDevicePollingStatus(global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetDevicePollingStatus(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetDevicePollingStatus(global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetDevicePollingStatus, null, options, request);
      }
      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetDevicePollingStatusAsync(global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetDevicePollingStatusAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 根据设备记录查询
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetDevicePollingStatusAsync(global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetDevicePollingStatus, null, options, request);
      }
      /// <summary>
      /// 根据分页加载组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult LoadGroupByPage(global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return LoadGroupByPage(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 根据分页加载组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult LoadGroupByPage(global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_LoadGroupByPage, null, options, request);
      }
      /// <summary>
      /// 根据分页加载组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> LoadGroupByPageAsync(global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return LoadGroupByPageAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 根据分页加载组
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> LoadGroupByPageAsync(global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_LoadGroupByPage, null, options, request);
      }
      /// <summary>
      /// 检查设备模板是否串口协议
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckDeviceTemplateSerialProtocol(global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckDeviceTemplateSerialProtocol(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查设备模板是否串口协议
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckDeviceTemplateSerialProtocol(global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CheckDeviceTemplateSerialProtocol, null, options, request);
      }
      /// <summary>
      /// 检查设备模板是否串口协议
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceTemplateSerialProtocolAsync(global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckDeviceTemplateSerialProtocolAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查设备模板是否串口协议
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceTemplateSerialProtocolAsync(global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CheckDeviceTemplateSerialProtocol, null, options, request);
      }
      /// <summary>
      /// 检查是否透传协议
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckIsTransProtocol(global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckIsTransProtocol(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查是否透传协议
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckIsTransProtocol(global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CheckIsTransProtocol, null, options, request);
      }
      /// <summary>
      /// 检查是否透传协议
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckIsTransProtocolAsync(global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckIsTransProtocolAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查是否透传协议
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckIsTransProtocolAsync(global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CheckIsTransProtocol, null, options, request);
      }
      /// <summary>
      /// 检查设备有没有模板
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckDeviceHasTemplate(global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckDeviceHasTemplate(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查设备有没有模板
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckDeviceHasTemplate(global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CheckDeviceHasTemplate, null, options, request);
      }
      /// <summary>
      /// 检查设备有没有模板
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceHasTemplateAsync(global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckDeviceHasTemplateAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查设备有没有模板
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceHasTemplateAsync(global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CheckDeviceHasTemplate, null, options, request);
      }
      /// <summary>
      /// 检查设备是否注册
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckDeviceRegister(global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckDeviceRegister(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查设备是否注册
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult CheckDeviceRegister(global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_CheckDeviceRegister, null, options, request);
      }
      /// <summary>
      /// 检查设备是否注册
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceRegisterAsync(global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CheckDeviceRegisterAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 检查设备是否注册
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> CheckDeviceRegisterAsync(global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CheckDeviceRegister, null, options, request);
      }
      /// <summary>
      /// 获取串口服务器配置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetSerial2SerialDeviceSetting(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSerial2SerialDeviceSetting(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取串口服务器配置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult GetSerial2SerialDeviceSetting(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetSerial2SerialDeviceSetting, null, options, request);
      }
      /// <summary>
      /// 获取串口服务器配置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetSerial2SerialDeviceSettingAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSerial2SerialDeviceSettingAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 获取串口服务器配置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> GetSerial2SerialDeviceSettingAsync(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetSerial2SerialDeviceSetting, null, options, request);
      }
      /// <summary>
      /// 设定串口服务器配置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult SetSerial2SerialDeviceSetting(global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetSerial2SerialDeviceSetting(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 设定串口服务器配置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      public virtual global::Common.Rpc.Grpc.Command.CommandResult SetSerial2SerialDeviceSetting(global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_SetSerial2SerialDeviceSetting, null, options, request);
      }
      /// <summary>
      /// 设定串口服务器配置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> SetSerial2SerialDeviceSettingAsync(global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SetSerial2SerialDeviceSettingAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// 设定串口服务器配置
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      public virtual grpc::AsyncUnaryCall<global::Common.Rpc.Grpc.Command.CommandResult> SetSerial2SerialDeviceSettingAsync(global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_SetSerial2SerialDeviceSetting, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected override CloudDeviceCommandClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new CloudDeviceCommandClient(configuration);
      }
    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static grpc::ServerServiceDefinition BindService(CloudDeviceCommandBase serviceImpl)
    {
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_AddVsPortChannel, serviceImpl.AddVsPortChannel)
          .AddMethod(__Method_AddSingleVsPortChannel, serviceImpl.AddSingleVsPortChannel)
          .AddMethod(__Method_CheckSingelVsPortCreated, serviceImpl.CheckSingelVsPortCreated)
          .AddMethod(__Method_GetSingelVsPort, serviceImpl.GetSingelVsPort)
          .AddMethod(__Method_DeleteVsPortChannelByNames, serviceImpl.DeleteVsPortChannelByNames)
          .AddMethod(__Method_QueryVsPortsByPage, serviceImpl.QueryVsPortsByPage)
          .AddMethod(__Method_QueryVsPortsBySn, serviceImpl.QueryVsPortsBySn)
          .AddMethod(__Method_ResetCounter, serviceImpl.ResetCounter)
          .AddMethod(__Method_SetGlobalChannelParams, serviceImpl.SetGlobalChannelParams)
          .AddMethod(__Method_GetGlobalChannelParams, serviceImpl.GetGlobalChannelParams)
          .AddMethod(__Method_CloudApi_GetAllDeviceList, serviceImpl.CloudApi_GetAllDeviceList)
          .AddMethod(__Method_CloudApi_GetAllProjects, serviceImpl.CloudApi_GetAllProjects)
          .AddMethod(__Method_CloudApi_GetAllDevGroups, serviceImpl.CloudApi_GetAllDevGroups)
          .AddMethod(__Method_CloudApi_GetDeviceTempl, serviceImpl.CloudApi_GetDeviceTempl)
          .AddMethod(__Method_CloudApi_GetTransGroup, serviceImpl.CloudApi_GetTransGroup)
          .AddMethod(__Method_CloudApi_AddTransGroup, serviceImpl.CloudApi_AddTransGroup)
          .AddMethod(__Method_AddDevice, serviceImpl.AddDevice)
          .AddMethod(__Method_GetEditDevicePollingStatus, serviceImpl.GetEditDevicePollingStatus)
          .AddMethod(__Method_LoadDevByPage, serviceImpl.LoadDevByPage)
          .AddMethod(__Method_LoadDevSP, serviceImpl.LoadDevSP)
          .AddMethod(__Method_GetDevicePollingStatus, serviceImpl.GetDevicePollingStatus)
          .AddMethod(__Method_LoadGroupByPage, serviceImpl.LoadGroupByPage)
          .AddMethod(__Method_CheckDeviceTemplateSerialProtocol, serviceImpl.CheckDeviceTemplateSerialProtocol)
          .AddMethod(__Method_CheckIsTransProtocol, serviceImpl.CheckIsTransProtocol)
          .AddMethod(__Method_CheckDeviceHasTemplate, serviceImpl.CheckDeviceHasTemplate)
          .AddMethod(__Method_CheckDeviceRegister, serviceImpl.CheckDeviceRegister)
          .AddMethod(__Method_GetSerial2SerialDeviceSetting, serviceImpl.GetSerial2SerialDeviceSetting)
          .AddMethod(__Method_SetSerial2SerialDeviceSetting, serviceImpl.SetSerial2SerialDeviceSetting).Build();
    }

    /// <summary>Register service method with a service binder with or without implementation. Useful when customizing the service binding logic.
    /// Note: this method is part of an experimental API that can change or be removed without any prior notice.</summary>
    /// <param name="serviceBinder">Service methods will be bound by calling <c>AddMethod</c> on this object.</param>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static void BindService(grpc::ServiceBinderBase serviceBinder, CloudDeviceCommandBase serviceImpl)
    {
      serviceBinder.AddMethod(__Method_AddVsPortChannel, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.VsPortChannelRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.AddVsPortChannel));
      serviceBinder.AddMethod(__Method_AddSingleVsPortChannel, serviceImpl == null ? null : new grpc::DuplexStreamingServerMethod<global::Common.Rpc.Grpc.Device.AddSingleVsPortChannelRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.AddSingleVsPortChannel));
      serviceBinder.AddMethod(__Method_CheckSingelVsPortCreated, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CheckSingelVsPortCreatedRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CheckSingelVsPortCreated));
      serviceBinder.AddMethod(__Method_GetSingelVsPort, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.GetSingelVsPortRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.GetSingelVsPort));
      serviceBinder.AddMethod(__Method_DeleteVsPortChannelByNames, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.DeleteVsPortChannelByNamesRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.DeleteVsPortChannelByNames));
      serviceBinder.AddMethod(__Method_QueryVsPortsByPage, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.QueryVsPortsByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.QueryVsPortsByPage));
      serviceBinder.AddMethod(__Method_QueryVsPortsBySn, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.QueryVsPortsBySnRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.QueryVsPortsBySn));
      serviceBinder.AddMethod(__Method_ResetCounter, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.ResetCounterRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.ResetCounter));
      serviceBinder.AddMethod(__Method_SetGlobalChannelParams, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.SetGlobalChannelParamsRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.SetGlobalChannelParams));
      serviceBinder.AddMethod(__Method_GetGlobalChannelParams, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Google.Protobuf.WellKnownTypes.Empty, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.GetGlobalChannelParams));
      serviceBinder.AddMethod(__Method_CloudApi_GetAllDeviceList, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CloudApi_GetAllDeviceListRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CloudApi_GetAllDeviceList));
      serviceBinder.AddMethod(__Method_CloudApi_GetAllProjects, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CloudApi_GetAllProjectsRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CloudApi_GetAllProjects));
      serviceBinder.AddMethod(__Method_CloudApi_GetAllDevGroups, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CloudApi_GetAllDevGroupsRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CloudApi_GetAllDevGroups));
      serviceBinder.AddMethod(__Method_CloudApi_GetDeviceTempl, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CloudApi_GetDeviceTemplRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CloudApi_GetDeviceTempl));
      serviceBinder.AddMethod(__Method_CloudApi_GetTransGroup, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CloudApi_GetTransGroupRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CloudApi_GetTransGroup));
      serviceBinder.AddMethod(__Method_CloudApi_AddTransGroup, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CloudApi_AddTransGroupRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CloudApi_AddTransGroup));
      serviceBinder.AddMethod(__Method_AddDevice, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.AddDeviceRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.AddDevice));
      serviceBinder.AddMethod(__Method_GetEditDevicePollingStatus, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.GetEditDevicePollingStatusRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.GetEditDevicePollingStatus));
      serviceBinder.AddMethod(__Method_LoadDevByPage, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.LoadDevByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.LoadDevByPage));
      serviceBinder.AddMethod(__Method_LoadDevSP, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.LoadDevSPRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.LoadDevSP));
      serviceBinder.AddMethod(__Method_GetDevicePollingStatus, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.GetDevicePollingStatusRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.GetDevicePollingStatus));
      serviceBinder.AddMethod(__Method_LoadGroupByPage, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.LoadGroupByPageRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.LoadGroupByPage));
      serviceBinder.AddMethod(__Method_CheckDeviceTemplateSerialProtocol, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CheckDeviceTemplateSerialProtocolRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CheckDeviceTemplateSerialProtocol));
      serviceBinder.AddMethod(__Method_CheckIsTransProtocol, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CheckIsTransProtocolRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CheckIsTransProtocol));
      serviceBinder.AddMethod(__Method_CheckDeviceHasTemplate, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CheckDeviceHasTemplateRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CheckDeviceHasTemplate));
      serviceBinder.AddMethod(__Method_CheckDeviceRegister, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.CheckDeviceRegisterRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.CheckDeviceRegister));
      serviceBinder.AddMethod(__Method_GetSerial2SerialDeviceSetting, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Google.Protobuf.WellKnownTypes.Empty, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.GetSerial2SerialDeviceSetting));
      serviceBinder.AddMethod(__Method_SetSerial2SerialDeviceSetting, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Common.Rpc.Grpc.Device.SetSerial2SerialDeviceSettingRequest, global::Common.Rpc.Grpc.Command.CommandResult>(serviceImpl.SetSerial2SerialDeviceSetting));
    }

  }
}
#endregion
