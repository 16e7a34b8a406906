/*
 * Collects per-frame timing and correction counters and logs a UMA_QUALITY summary once counted
 * frames reach three seconds. Each Begin must be paired with End. The first Begin of a new frame
 * folds the previous frame into the totals.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
internal static class UmaQualityDiagnostics {
  internal static long Begin() {
    if (frame != Time.frameCount) {
      // Frames with no Begin calls add no frame count or elapsed time, so fps covers only active
      // frames.
      if (active > 0) { frames++; peak=Math.Max(peak,active); float now=Time.unscaledDeltaTime; elapsed+=now; maxFrame=Math.Max(maxFrame,now); }
      active = 0; frame = Time.frameCount;
      if (elapsed >= 3f && frames > 0) {
        UnityEngine.Debug.Log(string.Format(CultureInfo.InvariantCulture,
          "UMA_QUALITY frames={0} peakUnits={1} fps={2:F1} maxFrameMs={3:F1} visualMsPerFrame={4:F2} gripSamples={5} gripImproved={6} gripErrorBefore={7:F3} gripErrorAfter={8:F3} footSamples={9} collisionCorrections={10}",
          frames, peak, frames/elapsed, maxFrame*1000f, workMs/frames,
          grips, improved, grips>0?gripBefore/grips:0f, grips>0?gripAfter/grips:0f, feet, collisions));
        frames=peak=grips=improved=feet=collisions=0; elapsed=gripBefore=gripAfter=maxFrame=0; workMs=0;
      }
    }
    active++; return Stopwatch.GetTimestamp();
  }
  internal static void End(long start) { workMs += (Stopwatch.GetTimestamp()-start)*ticksToMs; }
  internal static void Grip(float before,float after) {
    // The sum is tested, so a single NaN or infinite argument drops the pair. A sample counts as
    // improved only when it drops by more than 1e-5.
    if (float.IsNaN(before+after) || float.IsInfinity(before+after)) return;
    grips++; gripBefore+=before; gripAfter+=after; if (after+1e-5f<before) improved++;
  }
  internal static void Foot() { feet++; } internal static void Collision() { collisions++; }
  static int frame=-1, active, peak, frames, grips, improved, feet, collisions;
  static float elapsed, gripBefore, gripAfter, maxFrame; static double workMs;
  static readonly double ticksToMs=1000.0/Stopwatch.Frequency;
}
