/*
 * The display jobs: start, choosing a display, applying a resolution and a scale, through the
 * display stand-in whose state file each test owns.
 */
namespace ResScale.Tests;

public class DisplayTests
{
	[Fact]
	public void StartShowsThePrimaryDisplayItsSortedModesAndTheScales()
	{
		using FormDriver driver = new();
		Assert.Equal("屏幕1 - 1920 x 1080 - 主屏", driver.Text("comboDisplay"));
		Assert.Equal("当前分辨率：1920 x 1080", driver.Text("labelCurrentResolution"));
		Assert.Equal("当前缩放：125%", driver.Text("labelCurrentScale"));
		Assert.Equal(["2560 x 1440", "1920 x 1080", "1600 x 900", "1280 x 1024", "1280 x 720"], driver.Items("comboResolution"));
		Assert.Equal(["100%", "125%", "150%", "175%", "200%", "225%", "250%", "300%", "350%", "400%", "450%", "500%"], driver.Items("comboScale"));
		Assert.Equal("就绪", driver.Status);
		Assert.True(driver.Get<CheckBox>("checkScaleAllDisplays").Enabled);
	}

	[Fact]
	public void ChoosingADisplayShowsItsModesResolutionAndScale()
	{
		using FormDriver driver = new();
		driver.Get<ComboBox>("comboDisplay").SelectedIndex = 1;
		Assert.Equal(["1280 x 1024", "1280 x 960", "1024 x 768", "800 x 600"], driver.Items("comboResolution"));
		Assert.Equal("当前分辨率：1280 x 1024", driver.Text("labelCurrentResolution"));
		Assert.Equal("当前缩放：100%", driver.Text("labelCurrentScale"));
	}

	[Fact]
	public void ApplyingAResolutionChangesTheDisplay()
	{
		using FormDriver driver = new();
		driver.Choose("comboResolution", "2560 x 1440");
		driver.Click("buttonApply");
		Assert.Equal("分辨率已应用；缩放未变化", driver.Status);
		Assert.Equal("当前分辨率：2560 x 1440", driver.Text("labelCurrentResolution"));
		Assert.StartsWith("display 0 0 2560x1440 ", driver.StoredDisplay(0));
	}

	[Fact]
	public void ASizeTheDisplayRefusesIsReportedWithItsCode()
	{
		// A current mode that the display does not list still shows, and applying it is refused.
		using FormDriver driver = new(state => state.Replace("display 0 0 1920x1080", "display 0 0 1366x768"));
		Assert.Equal("1366 x 768", driver.Text("comboResolution"));
		driver.Click("buttonApply");
		Assert.Equal("分辨率应用失败，错误码：-2；缩放未变化", driver.Status);
	}

	[Fact]
	public void ApplyingAScaleSendsItsStepFromTheRecommendedScale()
	{
		using FormDriver driver = new();
		driver.Choose("comboScale", "175%");
		driver.Click("buttonApply");
		Assert.Equal("分辨率已应用；缩放已应用，可能需要热重启", driver.Status);
		Assert.Equal("当前缩放：175%", driver.Text("labelCurrentScale"));
		// 125% is recommended (step 0), so 175% is step +2.
		Assert.Equal("display 0 0 1920x1080 -1 2 3 Display 0", driver.StoredDisplay(0));

		driver.Click("buttonApply");
		Assert.Equal("分辨率已应用；缩放未变化", driver.Status);
	}

	[Fact]
	public void AScalePastTheDisplaysRangeIsClampedToIt()
	{
		using FormDriver driver = new();
		driver.Choose("comboScale", "300%");
		driver.Click("buttonApply");
		Assert.Equal("当前缩放：200%", driver.Text("labelCurrentScale"));
		Assert.Equal("display 0 0 1920x1080 -1 3 3 Display 0", driver.StoredDisplay(0));
	}

	[Fact]
	public void AScaleForAllDisplaysGivesOneMessageForEach()
	{
		using FormDriver driver = new();
		driver.Get<CheckBox>("checkScaleAllDisplays").Checked = true;
		driver.Choose("comboScale", "150%");
		driver.Click("buttonApply");
		Assert.Equal("分辨率已应用；屏幕1: 缩放已应用，可能需要热重启；屏幕2: 缩放已应用，可能需要热重启", driver.Status);
		Assert.Equal("display 0 0 1920x1080 -1 1 3 Display 0", driver.StoredDisplay(0));
		Assert.Equal("display 1920 0 1280x1024 0 2 2 Display 1", driver.StoredDisplay(1));
	}

	[Fact]
	public void ScaleStepsMapIntoTheTableOrFallBack()
	{
		// Display 0 spans more steps than the table holds, so the primary falls back to the system
		// DPI; display 1's current step lies past its maximum and is clamped to it.
		using FormDriver driver = new(state => state
			.Replace("dpi 120", "dpi 144")
			.Replace("-1 0 3 Display 0", "-4 0 8 Display 0")
			.Replace("0 0 2 Display 1", "-1 5 2 Display 1"));
		Assert.Equal("当前缩放：150%", driver.Text("labelCurrentScale"));
		driver.Get<ComboBox>("comboDisplay").SelectedIndex = 1;
		Assert.Equal("当前缩放：175%", driver.Text("labelCurrentScale"));
	}
}
