// Stand-in for YandexMetricaPCL: the analytics events the app reports, kept in order.
using System.Collections.Generic;

namespace YandexMetricaPCL
{
    public static class YandexMetrica
    {
        public static MetricaImplementation Implementation { get; } = new MetricaImplementation();
    }

    public class MetricaImplementation
    {
        public List<string> ReportedEvents { get; } = new List<string>();

        public void ReportEvent(string message)
        {
            lock (ReportedEvents) ReportedEvents.Add(message);
        }
    }
}
