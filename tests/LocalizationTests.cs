/*
 * Switching the interface language between the ini files beside the program, and the rules of
 * reading those files and of picking the starting one.
 */
using System.Globalization;

namespace ResScale.Tests;

public class LocalizationTests
{
	[Fact]
	public void SwitchingTheLanguageTurnsEveryTextAndKeepsTheDisplay()
	{
		using FormDriver driver = new();
		ComboBox language = driver.Get<ComboBox>("comboLanguage");
		// Index 0 is en-us and index 1 is zh-cn; the selections below rely on this order.
		Assert.Equal(["en-us", "zh-cn"], driver.Items("comboLanguage"));
		Assert.True(language.Enabled);
		// Display 2 is chosen first, so the switch can be seen to keep that selection while it
		// rebuilds the item text.
		driver.Get<ComboBox>("comboDisplay").SelectedIndex = 1;

		language.SelectedIndex = 0;
		Assert.Equal("Screen 2 - 1280 x 1024", driver.Text("comboDisplay"));
		// Items that are not selected are rebuilt as well, including the primary marker.
		Assert.Equal("Screen 1 - 1920 x 1080 - Primary", driver.Items("comboDisplay")[0]);
		// Each expected English text is compared with the control at the same position in the
		// array of names.
		Assert.Equal(["Current resolution: 1280 x 1024", "Current scale: 100%", "Display:", "Language:", "Apply", "Restart", "Save", "Switch", "Delete", "Apply scale to all displays", "Ready"],
			new[] { "labelCurrentResolution", "labelCurrentScale", "labelDisplay", "labelLanguage", "buttonApply", "buttonRestartExplorer", "buttonSave", "buttonApplyProfile", "buttonDeleteProfile", "checkScaleAllDisplays", "labelStatus" }.Select(driver.Text));
		Assert.Equal("Profile name", driver.Get<TextBox>("textProfileName").PlaceholderText);
		Assert.StartsWith("If something looks wrong", driver.Get<ToolTip>("toolTipRestart").GetToolTip(driver.Get<Button>("buttonRestartExplorer")));
		// With an empty name box, the profile is named from the resolution and scale, 1280x1024
		// 100%, and the status is already in English.
		driver.Click("buttonSave");
		Assert.Equal("Profile saved: 1280x1024 100%", driver.Status);

		// Switching back to zh-cn restores the Chinese texts, including the placeholder, which is
		// set through a property rather than Text.
		language.SelectedIndex = 1;
		Assert.Equal("屏幕2 - 1280 x 1024", driver.Text("comboDisplay"));
		Assert.Equal("屏幕1 - 1920 x 1080 - 主屏", driver.Items("comboDisplay")[0]);
		Assert.Equal("应用", driver.Text("buttonApply"));
		Assert.Equal("方案名称", driver.Get<TextBox>("textProfileName").PlaceholderText);
	}

	[Theory]
	[InlineData("en-US", "en-us", "Apply")]
	[InlineData("de-DE", "zh-cn", "应用")]
	public void TheStartingLanguageFollowsTheUiCulture(string culture, string language, string applyText)
	{
		CultureInfo before = CultureInfo.CurrentUICulture;
		// Only this thread's UI culture changes, and the finally block puts it back.
		Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
		try
		{
			using FormDriver driver = new();
			Assert.Equal(language, driver.Text("comboLanguage"));
			Assert.Equal(applyText, driver.Text("buttonApply"));
			// Without an explicit file the same culture chain picks the texts.
			Assert.Equal(applyText, ((Dictionary<string, string>)driver.Call("LoadLocalization")!)["ApplyButton"]);
		}
		finally
		{
			Thread.CurrentThread.CurrentUICulture = before;
		}
	}

	[Fact]
	public void IniFilesAreReadByTheirRules()
	{
		using FormDriver driver = new();
		string path = Path.Combine(driver.Folder, "test.ini");
		// The file tests the parsing rules: a comment may have leading spaces, the empty section
		// [] adds no prefix, only the first '=' splits, a repeated key keeps its last value, and a
		// key after [Main] gets the prefix Main.
		File.WriteAllLines(path, ["  # comment", "; comment", "", "[]", "ApplyButton = Go = now", "SaveProfileButton=First", "SaveProfileButton=Last", "StatusReady=   ", "[Main]", "ApplyButton=Sectioned"]);
		Dictionary<string, string> texts = (Dictionary<string, string>)driver.Call("LoadLocalization", path)!;
		// A whitespace-only value still creates its key, and the test expects keys in the order
		// they first appear.
		Assert.Equal(["ApplyButton", "SaveProfileButton", "StatusReady", "Main.ApplyButton"], texts.Keys);
		Assert.Equal("Go = now", texts["ApplyButton"]);
		Assert.Equal("Last", texts["SaveProfileButton"]);
		Assert.Equal("Sectioned", texts["Main.ApplyButton"]);

		// A blank value gives the fallback.
		typeof(Form1).GetField("texts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.SetValue(driver.Form, texts);
		// StatusReady exists but holds only spaces, so T returns the fallback it is given.
		Assert.Equal("fallback", driver.Call("T", "StatusReady", "fallback"));

		// A file without entries behaves as the built-in texts.
		File.WriteAllLines(path, ["# only a comment", "[Section]", "no equals sign", "=no key"]);
		Assert.Equal("应用", ((Dictionary<string, string>)driver.Call("LoadLocalization", path)!)["ApplyButton"]);
	}
}
