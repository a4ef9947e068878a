/*
 * Declares an internal Prism pub/sub event whose payload pairs a version string with an update
 * advice value, both fixed when it is built.
 */
using System;

namespace ServiceCore.Events
{
  /// <summary>
  /// 更新检查
  /// </summary>
  class UpdateCheckedEvent : Prism.Events.PubSubEvent<UpdateCheckedEventArgs>
  { }

  class UpdateCheckedEventArgs
  {
    public UpdateCheckedEventArgs(string version, UpdateAdvice advice)
    {
      Version = version;
      Advice = advice;
    }

    public string Version { get; }
    public UpdateAdvice Advice { get; }
  }
}
