/*
 * Wraps a device id and a window into a byte buffer as socket data. Memory exposes only the stored
 * bytes, starting at startIndex for bytesTransferred bytes, while RawData returns the whole
 * underlying array. Disposal only drops the buffer reference and marks the object disposed.
 */
using Common.Abstractions;
using Common.Rpc.Command;
using System;

namespace ServiceCore.Mqtt
{
  public class MqttData : ISocketData, IDisposable
  {
    public MqttData(string devId, byte[] memory, int startIndex, int bytesTransferred)
    {
      this.bytesTransferred = bytesTransferred;
      this.devId = devId;
      this.memory = memory;
      this.startIndex = startIndex;
    }

    /// <summary>
    /// AsMemory gives a view over the array without copying, e.g. startIndex 4 and bytesTransferred
    /// 10 cover array bytes 4 to 13.
    /// </summary>
    public ReadOnlyMemory<byte> Memory => this.memory.AsMemory(this.startIndex, this.bytesTransferred);

    public byte[] RawData => memory;

    /// <summary>
    /// This data has no handle, so reading Handle throws NotSupportedException.
    /// </summary>
    public long Handle => throw new NotSupportedException();

    public long? ClientHandle => null;

    #region MyRegion

    private readonly string devId;
    private byte[] memory;
    private readonly int startIndex;
    private readonly int bytesTransferred;

    #endregion

    public override string ToString()
    {
      // Renders the device id followed by the window's bytes as hyphen-separated hex, e.g. dev1
      // [01-0A-FF].
      return $"{devId} [{BitConverter.ToString(this.Memory.ToArray())}]";
    }

    #region IDisposable

    private bool disposedValue;
    protected virtual void Dispose(bool disposing)
    {
      if (!this.disposedValue)
      {
        //不能归还共享池,因为对象保存在Payload(字典,队列)中
        //字典存储每一次的Id和流程,无法确定什么时候移除
        this.memory = null;
        this.disposedValue = true;
      }
    }

    public void Dispose()
    {
      // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
      this.Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
