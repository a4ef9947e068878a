using Common.Mqtt;
using Common.Utils;

namespace Common.DevicesIO.Configurations
{
    /// <summary>
    /// Names this program on the cloud MQTT broker: Generate makes the app tag from the app name
    /// and the machine's UUID, or a random one where the UUID cannot be read.
    /// </summary>
    public class MqttManagerOption
    {
        public string AppNameForAppTag { get; set; }

        public string AppTag { get; private set; }

        public void Generate()
        {
            AppTag = EnvironmentExtension.GetMachineUUIDSupported()
                ? MqttUtil.CreateAppTagUUID(AppNameForAppTag, EnvironmentExtension.GetMachineUUID())
                : MqttUtil.CreateAppTagRandom();
        }
    }
}
