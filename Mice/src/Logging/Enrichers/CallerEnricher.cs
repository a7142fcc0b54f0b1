/*
 * Serilog enricher that sets a "Caller" property naming the method that logged. It walks the stack
 * starting three frames up and skips every frame whose method is declared in the Serilog assembly.
 * The first other frame is recorded as "[Type.Method]", or "<unknown method>" once a frame has no
 * method.
 */
using Serilog.Core;
using Serilog.Events;
using System.Diagnostics;
using System.Reflection;

namespace Mice.Logging.Enrichers
{
    class CallerEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            int skip = 3;
            while (true)
            {
                var stack = new System.Diagnostics.StackFrame(skip);
                if (!stack.HasMethod())
                {
                    logEvent.AddPropertyIfAbsent(new LogEventProperty("Caller", new ScalarValue("<unknown method>")));
                    return;
                }

                var method = stack.GetMethod();
                if (method.DeclaringType.Assembly != typeof(Serilog.Log).Assembly)
                {
                    string caller = "[" + method.DeclaringType.Name + "." + method.Name + "]";
                    logEvent.AddPropertyIfAbsent(new LogEventProperty("Caller", new ScalarValue(caller)));
                    break;
                }
                skip++;
            }
        }
    }
}
