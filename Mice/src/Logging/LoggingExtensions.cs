/*
 * Lets a Serilog configuration add the caller enricher by writing Enrich.WithCaller(); a null
 * configuration throws ArgumentNullException instead of registering anything.
 */
using Mice.Logging.Enrichers;
using Serilog;
using Serilog.Configuration;
using System;

namespace Mice.Logging
{
    public static class LoggingExtensions
    {
        public static LoggerConfiguration WithCaller(this LoggerEnrichmentConfiguration enrich)
        {
            if (enrich == null)
                throw new ArgumentNullException(nameof(enrich));

            return enrich.With<CallerEnricher>();
        }
    }
}
