/*
 * Filler image sizes as bit flags; powers of two let sizes combine, e.g. 1|2=3.
 */
using System;

[Flags]
public enum FillerImageTypeEnum
{
	None=0, 
	BigFiller=1, 
	SmallFiller=2,
	VerySmallFiller=4
}
