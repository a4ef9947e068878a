/*
 * Defines a Prism pub/sub event whose payload carries one serial port's settings (name, baud rate,
 * parity, word length and stop bits), so subscribers can apply the same configuration. The payload
 * is built once and exposes its values only through read-only properties.
 */
using Prism.Events;
using System;
using System.IO.Ports;

namespace ServiceCore.Events
{
  /// <summary>
  /// 同步串口的波特率
  /// </summary>
  public class SyncBaudRateEvent : PubSubEvent<SyncBaudRateEventArgs>
  { }

  public class SyncBaudRateEventArgs
  {
    public SyncBaudRateEventArgs(string portName, int baudRate, Parity parity, int wordLength, StopBits stopBits)
    {
      // Only the port name is checked; baud rate and word length are stored as given, with no
      // range checks.
      if (string.IsNullOrEmpty(portName))
      {
        throw new ArgumentException($"“{nameof(portName)}”不能为 null 或空。", nameof(portName));
      }

      this.portName = portName;
      this.baudRate = baudRate;
      this.parity = parity;
      this.wordLength = wordLength;
      this.stopBits = stopBits;
    }

    public string PortName => portName;
    public int BaudRate => baudRate;
    public Parity Parity => parity;
    public int WordLength => wordLength;
    public StopBits StopBits => stopBits;

    readonly string portName;
    int baudRate;
    Parity parity;
    int wordLength;
    StopBits stopBits;
  }
}
