/*
 * Records a sample name, the millisecond tick count and the current Unity frame number when it is
 * constructed, as a disposable object.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class SampleTimer : IDisposable
{
	private readonly long startTime;

	[CanBeNull]
	private readonly string sampleName;

	private int startFrame;

	public SampleTimer([CanBeNull] string _sampleName)
	{
		sampleName = _sampleName;
		startTime = Environment.TickCount;
		startFrame = Time.frameCount;
	}

	public void Dispose()
	{
	}
}
