namespace UICore.Utils
{
    /// <summary>
    /// State of the Lanrabex2Service Windows service. The values equal ServiceControllerStatus,
    /// which ServiceManager casts into this type; 0 means the service is not installed.
    /// </summary>
    public enum ServiceStatus
    {
        NotInstalled = 0,
        NotFound = NotInstalled,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    /// <summary>
    /// Which status a ServiceStatusChangeEvent reports: the Windows service (a ServiceStatus) or
    /// the RPC connection to it (1 connected, 0 not).
    /// </summary>
    public enum StatusType
    {
        Service,
        RpcClient
    }
}
