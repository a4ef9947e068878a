/*
 * Stores a logger, rejecting null at construction, and a log group name; the class defines no
 * other behaviour.
 */
using Common.Abstractions;
using System;

namespace UICore.Utils
{
    public class RpcUpdateManager
    {
        private const string LOG_GROUP = "RpcUpdateManager";
        private readonly ISimpleLogger _logger;


        public RpcUpdateManager(ISimpleLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
    }
}
