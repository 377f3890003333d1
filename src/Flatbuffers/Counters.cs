/*
 * Serializes a client counters batch into a FlatBuffers metrics request and finishes it in the
 * caller's builder. It writes the game id and device type strings, then one metric table per
 * counter holding its name, info and timestamp. The metrics vector and the root request come last,
 * since every child object must exist before the root table.
 */
using Google.FlatBuffers;

namespace ClientNetworking.Flatbuffers
{
    internal static class Counters
    {
        internal static void EncodeCounters(FlatBufferBuilder builder, global::ClientNetworking.Client.Counters request)
        {
            var gameIdOffset = builder.CreateString(request.gameId);
            var deviceTypeOffset = builder.CreateString(request.deviceType);

            // Create each CounterMetric object
            var metricOffsets = new Offset<global::com.daldedor.studio.contracts.client_user.CounterMetric>[request.counters.Length];
            // The metric array is sized from counters.Length and filled in order, so the vector
            // keeps the input order.
            for (int i = 0; i < request.counters.Length; i++)
            {
                var counter = request.counters[i];
                var nameOffset = builder.CreateString(counter.name);
                var infoOffset = builder.CreateString(counter.info);

                metricOffsets[i] = global::com.daldedor.studio.contracts.client_user.CounterMetric.CreateCounterMetric(
                    builder,
                    nameOffset,
                    infoOffset,
                    counter.timestamp
                );
            }

            var metricsOffset = global::com.daldedor.studio.contracts.client_user.EmitMetricsRequest.CreateMetricsVector(builder, metricOffsets);

            // Create root-level request
            var rootOffset = global::com.daldedor.studio.contracts.client_user.EmitMetricsRequest.CreateEmitMetricsRequest(
                builder,
                gameIdOffset,
                deviceTypeOffset,
                metricsOffset
            );

            builder.Finish(rootOffset.Value);
        }
    }
}
