/*
 * Per-frame timings held as four doubles, with a service exposing average and last frame times as
 * floats and a circular buffer of frames.
 */
using SRF;
using SRF.Service;
using SRDebugger.Internal;

namespace SRDebugger.Services
{
    public struct ProfilerFrame
    {
        public double FrameTime;
        public double OtherTime;
        public double RenderTime;
        public double UpdateTime;
    }

    public interface IProfilerService
    {
        float AverageFrameTime { get; }
        float LastFrameTime { get; }
        global::CircularBuffer.CircularBuffer<ProfilerFrame> FrameBuffer { get; }
    }
}
