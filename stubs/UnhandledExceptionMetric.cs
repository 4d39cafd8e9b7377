// Stand-in for the vendor's Box.Utilities.Exceptions crash metric. The upload endpoint is not
// rebuilt: the metric is written through Logging as one JSON object.
using System;
using Newtonsoft.Json;

namespace Box.Utilities.Exceptions
{
    public class UnhandledExceptionMetric
    {
        private readonly string component;
        private readonly Exception exception;

        public UnhandledExceptionMetric(string component, Exception exception)
        {
            this.component = component;
            this.exception = exception;
        }

        public void SendMetricToJsonGen204(string description)
        {
            Logging.Log(JsonConvert.SerializeObject(new
            {
                component,
                description,
                exception_type = exception.GetType().FullName,
                message = exception.Message,
                stack_trace = exception.StackTrace
            }), Logging.LogLevel.Fatal);
        }
    }
}
