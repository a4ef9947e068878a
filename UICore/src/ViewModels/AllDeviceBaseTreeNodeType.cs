using System;

namespace UICore.ViewModels
{
    /// <summary>
    /// Kind of node in the cloud device tree; projects and groups hold children, devices are
    /// leaves.
    /// </summary>
    [Flags]
    public enum AllDeviceBaseTreeNodeType
    {
        Project = 1,
        Group = 1 << 1,
        Device = 1 << 2
    }
}
