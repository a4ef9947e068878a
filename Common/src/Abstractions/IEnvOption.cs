namespace Common.Abstractions
{
    /// <summary>
    /// A setting of the running program, made by the factory given to RegisterEnvConfig.
    /// </summary>
    public interface IEnvOption<T>
    {
        T Get();
    }
}
