// Stand-in for Flurry's FLIPCallbacks (native callbacks of Flurry's app-promotion SDK). Written for this project from how the
// game subscribes to it, not Flurry's code. There is no native Flurry SDK here to detect a launch, so the event is never raised.
using System;

public static class FLIPCallbacks
{
    public static event Action ResumeLaunchDetected;
}
