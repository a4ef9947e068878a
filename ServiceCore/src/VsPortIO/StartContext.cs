/*
 * Carries the COM port into handler start-up and collects the exceptions that handlers report.
 * ThrowIfError raises them all together as one AggregateException and does nothing if none were
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceCore.VsPortIO
{
    internal class StartContext
    {
        public StartContext(StartParams startParams)
        {
            StartParams = startParams;
        }

        List<Exception> exceptions = new List<Exception>();

        public StartParams StartParams { get; }

        public void AddException(Exception ex)
        {
            this.exceptions.Add(ex);
        }

        public void ThrowIfError()
        {
            if(exceptions.Any())
            {
                throw new AggregateException("start handler failed!", exceptions);
            }
        }
    }

    internal class StartParams
    {
        public StartParams(string com)
        {
            ComPort = com;
        }

        public string ComPort { get; set; }
    }
}
