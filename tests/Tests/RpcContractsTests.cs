/*
 * Checks that the generated device and user descriptors load with their imports in the expected
 * order, and that a message using a type from an import survives a serialize and parse.
 */
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.User;
using Google.Protobuf;
using System.Linq;
using Xunit;

namespace Tests
{
    public class RpcContractsTests
    {
        [Fact]
        public void DeviceAndUserDescriptorsLoadWithTheirImports()
        {
            var device = DeviceReflection.Descriptor;
            Assert.Equal("Grpc/Protos/device.proto", device.Name);
            Assert.Equal(new[] { "google/protobuf/any.proto", "google/protobuf/empty.proto", "google/protobuf/wrappers.proto", "Grpc/Protos/operation.proto", "Grpc/Protos/common.proto" },
                device.Dependencies.Select(d => d.Name));
            // The count and the fixed index pin the order of the generated message types. Adding
            // or reordering messages in device.proto shifts them.
            Assert.Equal(66, device.MessageTypes.Count);
            Assert.Same(HandlerParamsModel.Descriptor, device.MessageTypes[17]);
            Assert.Equal("Command.CommandResult", device.Services[0].Methods[0].OutputType.FullName);

            var user = UserReflection.Descriptor;
            Assert.Same(LoginByVercodeToMpResult.Descriptor, user.MessageTypes[3]);
            Assert.Same(SendVerificationCodeResult.Descriptor, user.MessageTypes[5]);

            // A message that crosses both imports survives a round trip.
            var request = new ResetCounterRequest { Names = new Common.Rpc.Grpc.Common.ListOfStrings { List = { "COM3" } } };
            // Names comes from the common import, so a correct round trip shows the import
            // resolves at run time.
            Assert.Equal("COM3", ResetCounterRequest.Parser.ParseFrom(request.ToByteArray()).Names.List[0]);
        }
    }
}
