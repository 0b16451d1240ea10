/*
 * Named motion paths; Default, as the zero value, is what an unset field holds.
 */
using UnityEngine;

public enum MotionType
{
	Default,
	Parabola,
	ZigZag,
	Carousel
}
