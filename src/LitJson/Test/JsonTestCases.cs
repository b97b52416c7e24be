/*
 * Two test enums. The Instruments values are powers of two, so they can be combined.
 */
using System;
using NUnit.Framework;
using LitJson;

namespace LitJson.Test
{
	[Flags]
	public enum Instruments{
	    Bass = 1,
	    Guitar = 2,
	    Drums = 4,
	    Harp = 8
	}
	public enum Planets{
	    Jupiter, Saturn, Uranus, Neptune, Pluto
	}
}
