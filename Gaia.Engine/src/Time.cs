/*
 * Keeps scaled game time: App feeds PreUpdate a fixed step, Rate scales it into Delta and Total,
 * and Wave and Flicker derive periodic values from Total.
 */
using System;

namespace Gaia.Engine
{
public static class Time
{
	public static float Rate = 1.0f;
	public static float Delta { get; private set; }
	public static float Total { get; private set; }

	internal static void Init()
	{
		Delta = 0;
		Total = 0;
	}

	internal static void PreUpdate(float dt)
	{
		// Rate 0.5 turns a 1/60 step into 1/120; Rate 0 freezes Total.
		Delta = dt * Rate;
		Total += Delta;
	}

	public static float Wave(float from, float to, float time, float offsetPercent = 0f)
	{
		float range = (to - from) * 0.5f;
		// Phase covers one 2π cycle per `time` units of Total, and offsetPercent shifts it by that
		// fraction of a cycle; the result centers on the midpoint of from and to, swung by half
		// their difference.
		float offset = Calc.Sin(((Total + (time * offsetPercent)) / time) * (float)(Math.PI * 2)) * range;
		return from + range + offset;
	}

	public static bool Flicker(float onTime, float offTime)
	{
		// With onTime 0.2 and offTime 0.3 at Total 0.6: 0.6 % 0.5 = 0.1, below 0.2, so true.
		return (Total % (onTime + offTime)) < onTime;
	}
	
	public static bool Flicker(float time)
	{
		return Flicker(time, time);
	}
}

}
