/*
 * Runs the example's command loop under German culture, where the decimal mark is a comma, and
 * checks that "wait 0.5" still advances time half a second.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

// The example's command loop, as the README runs it
public class ExampleTests {
	[Fact]
	public void waitTakesSecondsWrittenWithADotInAnyCulture(){
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		Console.SetIn(new StringReader("wait 0.5\n"));
		try { Program.Main(new[] { "physics" }); }
		finally { CultureInfo.CurrentCulture = culture; }
		Assert.Equal(0.5f, Time.time, 2);
	}
}
