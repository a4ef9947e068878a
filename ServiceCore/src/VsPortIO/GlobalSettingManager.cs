/*
 * Holds the global channel parameters read from the storage registered under the key "global".
 * Callers can change chosen fields, and the whole set is written back after each change. Start
 * must run before SetGlobalChannelParams, because that method writes into the object Start loaded.
 */
using Common.Abstractions;
using Common.Exceptions;
using Common.Rpc.Grpc.Device;
using ServiceCore.Abstractions;
using ServiceCore.DataStoreage;
using System;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO
{
    public class GlobalSettingManager
    {
        private const string LOG_GROUP = "GlobalSettingManager";

        private readonly ISimpleLogger logger;
        private readonly GlobalLiteDbStoreage dBStoreage;

        private ChannelParams globalChannelParams;

        public GlobalSettingManager(ISimpleLogger logger, [Autofac.Features.AttributeFilters.KeyFilter("global")] IDBStoreage dBStoreage)
        {
            this.logger = logger ?? throw new ArgumentNullException("logger");
            // The cast runs before the null test: null input throws ArgumentNullException, and a
            // store of another type throws InvalidCastException.
            this.dBStoreage = (GlobalLiteDbStoreage)dBStoreage ?? throw new ArgumentNullException("dBStoreage");
        }

        public async Task Start()
        {
            try
            {
                this.globalChannelParams = await this.dBStoreage.GetGlobalChannelParams();
            }
            catch (DBOperationsTimeoutException ex)
            {
                this.logger.Warning("Load db but not ready", LOG_GROUP, ex);
            }
        }

        internal Task SetGlobalChannelParams(SetGlobalChannelParamsRequest @params)
        {
            // The work runs on the thread pool, and the returned task completes after the store
            // write.
            return Task.Run(async () =>
            {
                // Only fields whose flag is set in Type are copied. For Type = Packagetime |
                // Keepalive, PackageTime and KeepAlive change and the other three keep their
                // values.
                if (@params.Type.HasFlag(GlobalChannelParamsType.Packagetime))
                {
                    this.globalChannelParams.PackageTime = @params.PackageTime;
                }
                if (@params.Type.HasFlag(GlobalChannelParamsType.Packagelength))
                {
                    this.globalChannelParams.PackageLength = @params.PackageLength;
                }
                if (@params.Type.HasFlag(GlobalChannelParamsType.Simbaudrate))
                {
                    this.globalChannelParams.SimBaudRate = @params.SimBaudRate;
                }
                if (@params.Type.HasFlag(GlobalChannelParamsType.Syncbaudrate))
                {
                    this.globalChannelParams.SyncBaudRate = @params.SyncBaudRate;
                }
                if (@params.Type.HasFlag(GlobalChannelParamsType.Keepalive))
                {
                    this.globalChannelParams.KeepAlive = @params.KeepAlive;
                }
                await this.dBStoreage.SetGlobalChannelParams(this.globalChannelParams);
            });
        }

        internal ChannelParams GetGlobalChannelParams()
        {
            return this.globalChannelParams;
        }
    }
}
