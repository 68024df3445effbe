/*
 * Checks three parts of the game's common code without any scenes: aptitude item factories parsing
 * JSON, IniConfig reading settings, and I18n laying out right-to-left text. Each fact stands
 * alone, and the I18n one resets the engine world and the locale it changes.
 */
using GameCommon;
using GameCommon.Aptitude;
using LitJson;
using UnityEngine;
using Xunit;

public class BuildTests
{
	/// <summary>
	/// Every item gets id 41, which comes back as the parsed item's id.
	/// </summary>
	static AptitudeResponse.Item Item(string json) => new AptitudeResponse.Item(41, JsonMapper.ToObject(json));

	[Fact]
	public void AptitudeItemsParse()
	{
		var step = """["LB1",null,null,null,null,null,null,null,"SW8"]""";
		var four = string.Join(",", Enumerable.Repeat(step, 4));
		var a = new AbstractReasoningSequenceFactory().FromResponseItem(Item($$"""{"sequence":[{{four}}],"options":[{{four}}]}"""));
		var s = a.choices[3].symbols[1];
		// Four given steps give a missingIndex of 4, and the nulls in a step add no symbols, so
		// each step has two.
		Assert.Equal((41, 4, 2, 4), (a.id, a.missingIndex, a.values[0].symbols.Length, a.choices.Length));
		Assert.Equal((AbstractReasoningStep.Direction.SE, AbstractReasoningStep.Size.SMALL, AbstractReasoningStep.Shading.EMPTY, 8), (s.direction, s.size, s.shading, s.type));

		// The null is read as 0 and marks the missing index, 3, and negative values are kept.
		var n = new NumeracySequenceFactory().FromResponseItem(Item("""{"sequence":[2,4,6,null,10,-12]}"""));
		Assert.Equal(new[] { 2, 4, 6, 0, 10, -12 }, n.values);
		Assert.Equal(3, n.missingIndex);

		var c = new NumericalReasoningChartQuestionFactory().FromResponseItem(Item("""{"stem":{"id":7},"question":"How much?","options":["10 ","20",""]}"""));
		Assert.Equal((7, "How much?"), (c.stemId, c.questionText));
		// Options are trimmed, and an empty one is dropped.
		Assert.Equal(new[] { "10", "20" }, c.options);

		var v = new VerbalReasoningComprehensionFactory().FromResponseItem(Item("""{"stem":{"id":5,"title":"Bees ","intro":"Read.","text":"Bees hum."},"question":"Do bees hum?","options":["Yes","No",""]}"""));
		Assert.Equal((5, "Bees", "Bees hum.", "Do bees hum?"), (v.passageId, v.passageTitle, v.passageText, v.questionText));
		Assert.Equal(new[] { "Yes", "No" }, v.choices);

		// A string in a numeric sequence makes parsing throw.
		Assert.Throws<ItemParseException>(() => new NumeracySequenceFactory().FromResponseItem(Item("""{"sequence":[2,4,"six",null,10,12]}""")));
	}

	[Fact]
	public void IniSettingsRead()
	{
		var file = Path.GetTempFileName();
		// A comment line, an inline "#" comment, a ":" separator and mixed-case names, which the
		// lookups below match without regard to case.
		File.WriteAllText(file, "; settings\n[Game]\nData_Folder = /tmp/x  # where\nspeed: 1.5\n[api]\nretries = many\n");
		var config = new IniConfig(file);
		Assert.Equal("/tmp/x", config.GetString("game", "data_folder"));
		Assert.Equal(1.5f, config.GetFloat("GAME", "speed"));
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		// With a decimal comma as the current culture, "1.5" is still read as 1.5.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE"); // a decimal comma
		float speed = config.GetFloat("game", "speed");
		System.Globalization.CultureInfo.CurrentCulture = culture;
		Assert.Equal(1.5f, speed);
		// A value that isn't a number and a key that is missing both give the default passed in.
		Assert.Equal(3, config.GetInt("api", "retries", 3));
		Assert.Equal("prod", config.GetString("api", "environment", "prod"));
	}

	[Fact]
	public void I18nTranslatesRightToLeft()
	{
		Headless.Reset();
		Headless.resourcesPath = Path.Combine(AppContext.BaseDirectory, "data", "Resources");
		try
		{
			I18n.ChangeLocale("ar_SA");
			// With true the translation comes back unchanged, not laid out.
			Assert.Equal("السؤال {0}/{1}", I18n._("lbl", "Question {0}/{1}", true));
			// Laid out for a left-to-right renderer: read right to left it says "السؤال 3/12".
			Assert.Equal("21/3 " + new string("السؤال".Reverse().ToArray()), I18n.FormatString(I18n._("lbl", "Question {0}/{1}"), 3, 12));
			// The digits are reversed even without a translation while the locale is ar_SA.
			Assert.Equal("70:50", I18n.FormatString("{0:d2}:{1:d2}", 5, 7));
		}
		finally
		{
			// The locale is restored, since it is static state the next tests share.
			I18n.ChangeLocale("en_GB");
		}
	}
}
