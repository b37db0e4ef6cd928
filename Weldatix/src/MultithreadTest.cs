/*
 * Benchmarks CPU threads by estimating pi with a Monte Carlo count. It times one run on the
 * calling thread, then one run per thread through Parallel.ForEach, and logs the estimate and the
 * time each thread took. Each run writes its count and duration into the static arrays at its own
 * index, so Run must allocate those arrays before any ComputeMonteCarloPi call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Weldatix
{
    public class MultithreadTest
    {
        private static ILog log = LogManager.GetLogger("MulthreadTest");

        /// <summary>
        /// Points sampled per run: 268,435,456.
        /// </summary>
        private static long limit = 1024 * 1024 * 256;
        private static long[] results;
        private static TimeSpan[] timesTaken;

        public static void Run(int threadCount = -1)
        {
            var numberOfThreads = Environment.ProcessorCount;

            if (threadCount > 0)
                numberOfThreads = threadCount;

            log.Debug("Thread count: " + numberOfThreads);
            log.Debug("Number of points per thread: " + limit.ToString("N0"));


            var threadsIds = new List<int>();
            for (int i = 0; i < numberOfThreads; i++)
                threadsIds.Add(i);


            var threads = new Thread[numberOfThreads];
            results = new long[numberOfThreads];
            timesTaken = new TimeSpan[numberOfThreads];

            log.Debug("Startig thread test.");

            var sw = Stopwatch.StartNew();
            // The single-thread run uses index 0, so its entries are overwritten by the parallel
            // run for thread 0.
            ComputeMonteCarloPi(0);
            sw.Stop();
            log.Debug("Single thread run time:   " + FormatTime(sw.Elapsed));

            log.Debug("Using paralle for each");
            sw = Stopwatch.StartNew();
            Parallel.ForEach(threadsIds, x =>
            {
                ComputeMonteCarloPi(x);
            });
            sw.Stop();

            sw.Stop();

            
            // Points fall in a unit square centred on the origin, and the circle of radius 0.5
            // covers pi/4 of it. So an inside/limit ratio near 0.785, times 4, gives about 3.14.
            var avg = results.Average();
            var piAproximation = avg / limit;
            var pi = piAproximation * 4;

            log.Debug("Pi: " + pi);

            log.Debug("Overall duration:   " + FormatTime(sw.Elapsed));

            for (int i = 0; i < numberOfThreads; i++)
                log.Debug("Thread " + i.ToString().PadLeft(2, '0') + " duration: " + FormatTime(timesTaken[i]));
        }

        private static void ComputeMonteCarloPi(Object o)
        {
            var index = (int)o;
            // Every run is seeded with 0, so all runs draw the same sequence and return the same
            // count.
            Random random = new Random(0);
            var sw = Stopwatch.StartNew();
            var val = SamplePoints(random);
            sw.Stop();

            timesTaken[index] = sw.Elapsed;
            results[index] = val;
        }

        public static long SamplePoints(Random random)
        {
            long inside = 0;

            for (long count = 0; count < limit; count++)
            {
                var x = random.NextDouble() - 0.5;
                var y = random.NextDouble() - 0.5;
                // 0.25 is the squared radius 0.5, so the test needs no square root.
                if (x * x + y * y <= 0.25)
                    inside++;
            }

            return inside;
        }

        private static string FormatTime(TimeSpan time, int padLeft = 7)
        {
            return time.TotalMilliseconds.ToString("N0").PadLeft(padLeft);
        }
    }
}
