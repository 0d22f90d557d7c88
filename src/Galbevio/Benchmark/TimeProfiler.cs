/*
 * Times rendering with wall-clock ticks. StartRendering stamps a start, and StopRendering counts a
 * frame and adds its span to a running total. The getters report that total and the latest span in
 * milliseconds.
 */
using System;
using UnityEngine;

namespace Galbevio.Benchmark
{

    public class TimeProfiler
    {
        int frameCount;
        long startTicks;
        float elapsedTime;
        float renderingTime;

        public TimeProfiler()
        {
            Reset();
        }

        public void StartRendering()
        {
            startTicks = DateTime.Now.Ticks;
        }

        public void StopRendering()
        {
            frameCount++;
            // The span is kept in ticks. A Stop with no matching Start measures from the last
            // Start or Reset.
            renderingTime = DateTime.Now.Ticks - startTicks;
            elapsedTime += renderingTime;
        }

        public void Reset()
        {
            frameCount = 0;
            elapsedTime = 0;
            renderingTime = 0;
            startTicks = DateTime.Now.Ticks;
        }

        public float GetElapsedTime()
        {
            // Ticks are 100 ns, so 166,667 ticks is about 16.7 ms.
            return elapsedTime / TimeSpan.TicksPerMillisecond;
        }

        public int GetFrameCount()
        {
            return frameCount;
        }

        public float GetRenderingTime()
        {
            // Returns only the most recent frame. For example, 50,000 ticks returns 5 ms.
            return renderingTime / TimeSpan.TicksPerMillisecond;
        }
    }
}
