/*
 * The profile jobs: save, select, apply, delete and load at start, with profiles.json under the
 * driver's own XDG_CONFIG_HOME.
 */
using static ResScale.Tests.FormDriver;

namespace ResScale.Tests;

public class ProfileTests
{
	/// <summary>
	/// Main targets Display 0 at 1600x900, and Side targets Display 1 at 1024x768 with the scale
	/// applied to all displays. Both profiles use 150%.
	/// </summary>
	private static readonly string TwoProfiles = $"[{Profile("Main", 1600, 900, 150, "Display 0")},{Profile("Side", 1024, 768, 150, "Display 1", all: true)}]";

	[Fact]
	public void SavingWritesTheProfileAndTheSameNameOverwritesIt()
	{
		using FormDriver driver = new();
		driver.Get<TextBox>("textProfileName").Text = "Work";
		driver.Choose("comboResolution", "2560 x 1440");
		driver.Click("buttonSave");
		Assert.Equal("已保存方案：Work", driver.Status);
		// The check expects indented JSON with a space after each colon.
		Assert.Contains("\"Width\": 2560", File.ReadAllText(driver.ProfilesPath));

		driver.Choose("comboResolution", "1280 x 720");
		// Saving again under the same name replaces the entry, so the list still holds a single
		// Work. Its target is Display 0 because the primary display is the one selected.
		driver.Click("buttonSave");
		string json = File.ReadAllText(driver.ProfilesPath);
		Assert.Equal(["Work"], driver.Items("listProfiles"));
		Assert.Contains("\"Width\": 1280", json);
		Assert.Contains("\"TargetDisplayDeviceName\": \"Display 0\"", json);
	}

	[Fact]
	public void AProfileWithoutANameIsNamedFromItsValues()
	{
		using FormDriver driver = new();
		// The name box is still empty, so the name comes from the current 1920x1080 at 125%.
		driver.Click("buttonSave");
		Assert.Equal("已保存方案：1920x1080 125%", driver.Status);
		Assert.Equal(["1920x1080 125%"], driver.Items("listProfiles"));
	}

	[Fact]
	public void AFailedWriteIsReportedAndUndone()
	{
		using FormDriver driver = new(profilesJson: TwoProfiles);
		// A folder where the file should be makes every write fail.
		File.Delete(driver.ProfilesPath);
		Directory.CreateDirectory(driver.ProfilesPath);
		driver.Get<TextBox>("textProfileName").Text = "Main";
		driver.Choose("comboResolution", "2560 x 1440");
		driver.Click("buttonSave");
		// The status begins with the failure prefix, followed by the error text.
		Assert.StartsWith("保存方案失败：", driver.Status);
		// Saving under a new name fails too, and the list keeps exactly Main and Side, without
		// New.
		driver.Get<TextBox>("textProfileName").Text = "New";
		driver.Click("buttonSave");
		Assert.Equal(["Main", "Side"], driver.Items("listProfiles"));

		// Selecting Main again shows the values it had before the failed save.
		driver.Get<ListBox>("listProfiles").SelectedIndex = 1;
		// Moving to Side and back makes the selection handler load Main again, so it shows 1600 x
		// 900 rather than the 2560 x 1440 of the failed save.
		driver.Get<ListBox>("listProfiles").SelectedIndex = 0;
		Assert.Equal("1600 x 900", driver.Text("comboResolution"));
	}

	[Fact]
	public void SelectingAProfileSetsTheControls()
	{
		using FormDriver driver = new(profilesJson: TwoProfiles);
		// Selecting Side fills every control from the profile: the display, resolution, scale, the
		// all-displays box and the name.
		driver.Get<ListBox>("listProfiles").SelectedIndex = 1;
		Assert.Equal("屏幕2 - 1280 x 1024", driver.Text("comboDisplay"));
		Assert.Equal("1024 x 768", driver.Text("comboResolution"));
		Assert.Equal("150%", driver.Text("comboScale"));
		Assert.True(driver.Get<CheckBox>("checkScaleAllDisplays").Checked);
		Assert.Equal("Side", driver.Text("textProfileName"));
		Assert.Equal("已选择方案：Side", driver.Status);
	}

	[Fact]
	public void ApplyingAProfileAppliesItsDisplayResolutionAndScale()
	{
		using FormDriver driver = new(profilesJson: TwoProfiles);
		driver.Get<ListBox>("listProfiles").SelectedIndex = 0;
		driver.Click("buttonApplyProfile");
		Assert.Equal("分辨率已应用；缩放已应用，可能需要热重启", driver.Status);
		// The resolution becomes 1600x900. Since 125% is the recommended step 0, 150% is stored as
		// current step 1.
		Assert.Equal("display 0 0 1600x900 -1 1 3 Display 0", driver.StoredDisplay(0));
	}

	[Fact]
	public void AProfileForAnAbsentDisplayAppliesNothing()
	{
		using FormDriver driver = new(profilesJson: $"[{Profile("Gone", 1600, 900, 150, "Display 9")}]");
		// The state file is captured first so the test can show it is left unchanged.
		string before = File.ReadAllText(driver.DisplaysPath);
		driver.Get<ListBox>("listProfiles").SelectedIndex = 0;
		driver.Click("buttonApplyProfile");
		// The message names the profile's TargetDisplayName, "Gone screen", not its device name.
		Assert.Equal("方案中的目标显示器当前不可用：Gone screen", driver.Status);
		Assert.Equal(before, File.ReadAllText(driver.DisplaysPath));
	}

	[Fact]
	public void AProfileScaleOutsideTheTableIsRefused()
	{
		using FormDriver driver = new(profilesJson: $"[{Profile("Odd", 1920, 1080, 110, "Display 0")}]");
		driver.Get<ListBox>("listProfiles").SelectedIndex = 0;
		driver.Click("buttonApplyProfile");
		// 110% is not in the scale table, so only the resolution is applied and the scale is
		// reported as unsupported.
		Assert.Equal("分辨率已应用；缩放值不受支持", driver.Status);
	}

	[Fact]
	public void DeletingAProfileRemovesItFromTheListAndTheFile()
	{
		using FormDriver driver = new(profilesJson: TwoProfiles);
		driver.Get<ListBox>("listProfiles").SelectedIndex = 0;
		driver.Click("buttonDeleteProfile");
		Assert.Equal("已删除方案", driver.Status);
		Assert.Equal(["Side"], driver.Items("listProfiles"));
		// Deleting also rewrites profiles.json without Main.
		Assert.DoesNotContain("Main", File.ReadAllText(driver.ProfilesPath));
	}

	[Fact]
	public void AMalformedProfilesFileIsReportedAndLeavesNoProfiles()
	{
		using FormDriver driver = new(profilesJson: "[{\"Name\":");
		// The truncated JSON fails to parse at start, so the status shows the read failure and no
		// profiles are listed.
		Assert.StartsWith("读取方案失败：", driver.Status);
		Assert.Empty(driver.Items("listProfiles"));
	}
}
