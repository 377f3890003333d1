/*
 * Packages counter metrics for a game id and device type into a request whose fields are readonly.
 * Each CounterMetric holds a name, info text and a long timestamp.
 */
using System;

namespace ClientNetworking.Models.User
{
    public class EmitMetricsRequest
    {
        public readonly String gameId;
        public readonly String deviceType;
        public readonly CounterMetric[] metrics;

        public EmitMetricsRequest(String gameId, String deviceType, CounterMetric[] metrics)
        {

            this.gameId = gameId;
            this.deviceType = deviceType;
            this.metrics = metrics;
        }
    }

    public class CounterMetric
    {
        public String name;
        public String info;
        public long timestamp;

        /// <summary>
        /// Starts with a null name, so isInvalid returns true until a name is assigned.
        /// </summary>
        public CounterMetric()
        {
            name = null;
            info = null;
            timestamp = 0;
        }

        public CounterMetric(String name, String info, long timestamp)
        {
            this.name = name;
            this.info = info;
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Only the name decides validity: a metric with null info and a zero timestamp still
        /// counts as valid if it has a name.
        /// </summary>
        public bool isInvalid()
        {
            return name == null;
        }

    }
}
