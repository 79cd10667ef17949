/*
 * Runs the form: listing monitors, reading and changing each one's resolution and scale, and
 * storing named presets as JSON in the user's AppData folder. Monitors come from Screen.AllScreens
 * and are joined by GDI device name to DisplayConfig adapter and source ids. Resolutions go
 * through EnumDisplaySettings and ChangeDisplaySettingsEx; scale goes through DPI step requests
 * mapped via DpiVals. Selection handlers cascade: choosing a display refills its resolutions, and
 * profile actions select the display before resolution and scale. The loading flags mute handlers
 * while lists are rebound, and each action writes its outcome to labelStatus.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ResScale;

public partial class Form1 : Form
{
	/// <summary>
	/// In-memory presets bound to listProfiles. After every change, TrySaveProfiles writes the
	/// whole list back.
	/// </summary>
	private List<DisplayProfile> profiles = [];
	private readonly string profilesPath;
	/// <summary>
	/// Set while a combo is rebound, so its SelectedIndexChanged handler skips work that the
	/// rebinding method does once at the end.
	/// </summary>
	private bool languageLoading;
	private bool displayLoading;

	public Form1()
	{
		InitializeComponent();
		// Per-user path under the roaming AppData folder. The ResScale folder is created on the
		// first save.
		profilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ResScale", "profiles.json");
	}

	private void comboDisplay_SelectedIndexChanged(object? sender, EventArgs e)
	{
		// Ignored while RefreshDisplayOptions is rebinding, because that method refills the lists
		// itself afterwards.
		if (displayLoading)
		{
			return;
		}

		// Resolutions must be refilled for the new display before RefreshCurrentDisplayInfo
		// selects its current mode in that list.
		PopulateResolutionOptions();
		RefreshCurrentDisplayInfo();
	}

	private void RefreshDisplayOptions(bool preserveSelection = false)
	{
		// Remembered by device name because the option objects are recreated below.
		string? previousDeviceName = preserveSelection
			? (comboDisplay.SelectedItem as DisplayOption)?.DeviceName
			: null;

		displayLoading = true;
		displayOptions = GetDisplayOptions();
		// Clearing the DataSource first makes the control bind to the new list instance.
		comboDisplay.DataSource = null;
		comboDisplay.DisplayMember = nameof(DisplayOption.DisplayName);

		if (displayOptions.Count > 0)
		{
			comboDisplay.DataSource = displayOptions;
			DisplayOption? chosen = !string.IsNullOrWhiteSpace(previousDeviceName)
				? displayOptions.FirstOrDefault(option => string.Equals(option.DeviceName, previousDeviceName, StringComparison.OrdinalIgnoreCase))
				: null;
			// Falls back to the primary display, then to the first one, when the old device is
			// gone or nothing was kept.
			chosen ??= displayOptions.FirstOrDefault(option => option.IsPrimary) ?? displayOptions.First();
			comboDisplay.SelectedItem = chosen;
		}

		comboDisplay.Enabled = displayOptions.Count > 0;
		// Scaling all displays only means something with two or more, so with fewer the box is
		// also unticked.
		checkScaleAllDisplays.Enabled = displayOptions.Count > 1;
		if (displayOptions.Count <= 1)
		{
			checkScaleAllDisplays.Checked = false;
		}

		displayLoading = false;
		// Runs once here instead of in the muted change handler.
		PopulateResolutionOptions();
		RefreshCurrentDisplayInfo();
	}

	private List<DisplayOption> GetDisplayOptions()
	{
		Dictionary<string, DisplaySourceInfo> sourceMap = GetDisplaySourceMap();
		List<DisplayOption> result = [];
		Screen[] screens = Screen.AllScreens;
		for (int index = 0; index < screens.Length; index++)
		{
			Screen screen = screens[index];
			// Numbering follows Screen.AllScreens order, so the first screen is shown with number
			// 1.
			string shortName = TF("DisplayShortFormat", "屏幕{0}", index + 1);
			// LoadIni trims the leading space off an ini value, so the space is put back here.
			string primarySuffix = screen.Primary ? " " + T("DisplayPrimarySuffix", " - 主屏").TrimStart() : string.Empty;
			string displayName = $"{shortName} - {screen.Bounds.Width} x {screen.Bounds.Height}{primarySuffix}";
			// A screen missing from the DisplayConfig map still gets an option, with a default
			// adapter id, source 0 and HasDisplayConfigSource false. Scale calls for it then take
			// their fallback paths.
			bool hasSource = sourceMap.TryGetValue(screen.DeviceName, out DisplaySourceInfo sourceInfo);
			result.Add(new DisplayOption(
				index + 1,
				screen.DeviceName,
				shortName,
				displayName,
				screen.Primary,
				hasSource,
				hasSource ? sourceInfo.AdapterId : default,
				hasSource ? sourceInfo.SourceId : 0));
		}

		return result;
	}

	private Dictionary<string, DisplaySourceInfo> GetDisplaySourceMap()
	{
		Dictionary<string, DisplaySourceInfo> result = new(StringComparer.OrdinalIgnoreCase);
		// On any failure the map stays empty, and every option is built without a DisplayConfig
		// source.
		if (!TryGetPathsAndModes(out DISPLAYCONFIG_PATH_INFO[] paths, out DISPLAYCONFIG_MODE_INFO[] modes))
		{
			return result;
		}

		foreach (DISPLAYCONFIG_PATH_INFO path in paths)
		{
			if (TryGetSourceDeviceName(path.sourceInfo.adapterId, path.sourceInfo.id, out string? deviceName) && !string.IsNullOrWhiteSpace(deviceName))
			{
				// Keyed by the GDI device name, which is the same string Screen.DeviceName holds.
				// Several paths from one source write the same value.
				result[deviceName!] = new DisplaySourceInfo(path.sourceInfo.adapterId, path.sourceInfo.id);
			}
		}

		return result;
	}

	private DisplayOption? GetSelectedDisplay()
	{
		return comboDisplay.SelectedItem as DisplayOption;
	}

	private bool TrySelectDisplayOption(string deviceName)
	{
		if (string.IsNullOrWhiteSpace(deviceName))
		{
			return false;
		}

		DisplayOption? option = displayOptions.FirstOrDefault(option => string.Equals(option.DeviceName, deviceName, StringComparison.OrdinalIgnoreCase));
		if (option is null)
		{
			return false;
		}

		comboDisplay.SelectedItem = option;
		// Reports whether the combo really accepted the option. The selection also raises
		// comboDisplay_SelectedIndexChanged, which refills the resolutions for that display.
		return ReferenceEquals(comboDisplay.SelectedItem, option);
	}

	private void PopulateResolutionOptions()
	{
		comboResolution.Items.Clear();
		DisplayOption? display = GetSelectedDisplay();
		if (display is null)
		{
			return;
		}

		HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
		List<string> resolutions = [];
		// Mode numbers run from 0 until EnumDisplaySettings returns false. The same size appears
		// once per refresh rate and color depth, so the seen set keeps only its first occurrence.
		for (int modeNum = 0; ; modeNum++)
		{
			// A fresh DEVMODE on each pass carries the dmSize the call requires.
			DEVMODE mode = CreateDevMode();
			if (!EnumDisplaySettings(display.DeviceName, modeNum, ref mode))
			{
				break;
			}

			string text = $"{mode.dmPelsWidth} x {mode.dmPelsHeight}";
			if (seen.Add(text))
			{
				resolutions.Add(text);
			}
		}

		// Sorted numerically, widest first and then tallest: 2560 x 1440, 1920 x 1200, 1920 x
		// 1080. Plain text sorting would not give this order.
		resolutions = resolutions
			.Select(text =>
			{
				string[] parts = text.Split(new[] { " x " }, StringSplitOptions.None);
				return new { Text = text, Width = int.Parse(parts[0]), Height = int.Parse(parts[1]) };
			})
			.OrderByDescending(i => i.Width)
			.ThenByDescending(i => i.Height)
			.Select(i => i.Text)
			.ToList();

		foreach (string item in resolutions)
		{
			comboResolution.Items.Add(item);
		}
	}

	private void PopulateScaleOptions()
	{
		comboScale.Items.Clear();
		foreach (int v in DpiVals)
		{
			comboScale.Items.Add(FormatScaleText(v));
		}
	}

	private void RefreshCurrentDisplayInfo()
	{
		DisplayOption? display = GetSelectedDisplay();
		if (display is null)
		{
			// With no display selected, both labels show neutral values: 0 x 0 and 100%.
			labelCurrentResolution.Text = TF("CurrentResolutionFormat", "当前分辨率：{0} x {1}", 0, 0);
			labelCurrentScale.Text = TF("CurrentScaleFormat", "当前缩放：{0}%", 100);
			return;
		}

		(int width, int height) = GetCurrentResolution(display);
		labelCurrentResolution.Text = TF("CurrentResolutionFormat", "当前分辨率：{0} x {1}", width, height);

		int scale = GetSystemScalePercent(display);
		labelCurrentScale.Text = TF("CurrentScaleFormat", "当前缩放：{0}%", scale);

		// Try to sync combo box selections to the current state
		string currentResolutionText = FormatResolutionText(width, height);
		if (comboResolution.Items.Contains(currentResolutionText))
		{
			comboResolution.SelectedItem = currentResolutionText;
		}
		else
		{
			// A current size that is not among the listed modes is added, so the combo can still
			// show it.
			comboResolution.Items.Add(currentResolutionText);
			comboResolution.SelectedItem = currentResolutionText;
		}

		// Adds the current scale to the list when it is not a DpiVals entry, for example 110%.
		TrySelectScaleOption(scale, addIfMissing: true);
	}

	private void buttonApply_Click(object? sender, EventArgs e)
	{
		// ApplyCurrentSelections returns one message per action, and they are joined for the
		// single status label.
		labelStatus.Text = JoinStatusMessages(ApplyCurrentSelections());
	}

	private void buttonSave_Click(object? sender, EventArgs e)
	{
		DisplayOption? selectedDisplay = GetSelectedDisplay();
		if (selectedDisplay is null)
		{
			labelStatus.Text = T("StatusDisplaySelectionRequired", "请先选择要操作的显示器");
			return;
		}

		string name = textProfileName.Text.Trim();
		bool hasResolution = TryGetSelectedResolution(out int selectedWidth, out int selectedHeight);
		bool hasScale = TryGetSelectedScale(out int selectedScale);

		// When no resolution or scale is chosen, the display's current values are saved instead.
		if (!hasResolution)
		{
			(selectedWidth, selectedHeight) = GetCurrentResolution(selectedDisplay);
		}

		if (!hasScale)
		{
			selectedScale = GetSystemScalePercent(selectedDisplay);
		}

		if (string.IsNullOrWhiteSpace(name))
		{
			// An empty name is generated from the values, for example 1920x1080 125%. Profiles
			// saved this way with matching values therefore replace each other.
			name = $"{selectedWidth}x{selectedHeight} {selectedScale}%";
		}

		// Names match case-insensitively, so saving under an existing name overwrites that
		// profile.
		DisplayProfile? existing = profiles.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
		DisplayProfile? newProfile = null;
		// The old values are kept so the in-memory profile can be restored if writing the file
		// fails.
		int oldWidth = existing?.Width ?? 0;
		int oldHeight = existing?.Height ?? 0;
		int oldScale = existing?.ScalePercent ?? 0;
		string? oldTargetDisplayDeviceName = existing?.TargetDisplayDeviceName;
		string? oldTargetDisplayName = existing?.TargetDisplayName;
		bool oldApplyAll = existing?.ApplyScaleToAllDisplays ?? false;

		if (existing is not null)
		{
			existing.Width = selectedWidth;
			existing.Height = selectedHeight;
			existing.ScalePercent = selectedScale;
			existing.TargetDisplayDeviceName = selectedDisplay.DeviceName;
			existing.TargetDisplayName = selectedDisplay.DisplayName;
			existing.ApplyScaleToAllDisplays = checkScaleAllDisplays.Checked;
		}
		else
		{
			newProfile = new DisplayProfile
			{
				Name = name,
				Width = selectedWidth,
				Height = selectedHeight,
				ScalePercent = selectedScale,
				TargetDisplayDeviceName = selectedDisplay.DeviceName,
				TargetDisplayName = selectedDisplay.DisplayName,
				ApplyScaleToAllDisplays = checkScaleAllDisplays.Checked
			};
			profiles.Add(newProfile);
		}

		// On failure the list returns to its state before the click, so memory and file stay in
		// step.
		if (!TrySaveProfiles(out string saveError))
		{
			if (existing is not null)
			{
				existing.Width = oldWidth;
				existing.Height = oldHeight;
				existing.ScalePercent = oldScale;
				existing.TargetDisplayDeviceName = oldTargetDisplayDeviceName;
				existing.TargetDisplayName = oldTargetDisplayName;
				existing.ApplyScaleToAllDisplays = oldApplyAll;
			}
			else
			{
				profiles.Remove(newProfile!);
			}

			labelStatus.Text = TF("StatusProfileSaveFailed", "保存方案失败：{0}", saveError);
			return;
		}

		// Rebinds the list so that a new or updated entry shows.
		RefreshProfilesList();
		labelStatus.Text = TF("StatusProfileSaved", "已保存方案：{0}", name);
	}

	private void buttonApplyProfile_Click(object? sender, EventArgs e)
	{
		if (listProfiles.SelectedItem is not DisplayProfile profile)
		{
			return;
		}

		List<string> messages = [];

		if (!string.IsNullOrWhiteSpace(profile.TargetDisplayDeviceName))
		{
			// The display is chosen first. Its change handler refills the resolution list, and
			// only after that can the profile's resolution be found in it.
			bool displaySelected = TrySelectDisplayOption(profile.TargetDisplayDeviceName);
			if (!displaySelected)
			{
				string targetName = !string.IsNullOrWhiteSpace(profile.TargetDisplayName)
					? profile.TargetDisplayName!
					: profile.TargetDisplayDeviceName!;
				messages.Add(TF("StatusProfileDisplayUnavailable", "方案中的目标显示器当前不可用：{0}", targetName));
				// A profile tied to an absent display is not applied at all, so its settings
				// cannot land on another monitor.
				labelStatus.Text = JoinStatusMessages(messages);
				return;
			}
		}

		checkScaleAllDisplays.Checked = profile.ApplyScaleToAllDisplays;

		// A missing resolution or scale is reported, but applying still goes ahead.
		if (!TrySelectResolutionOption(profile.Width, profile.Height))
		{
			messages.Add(TF("StatusProfileResolutionUnavailable", "方案中的分辨率当前不可用：{0} x {1}", profile.Width, profile.Height));
		}

		// addIfMissing puts a value outside DpiVals into the list. When applied, such a value is
		// refused with StatusScaleUnsupported.
		if (!TrySelectScaleOption(profile.ScalePercent, addIfMissing: true))
		{
			messages.Add(TF("StatusProfileScaleUnsupported", "方案中的缩放值当前不受支持：{0}%", profile.ScalePercent));
		}

		// Selection messages come first, then the results of applying.
		messages.AddRange(ApplyCurrentSelections());
		labelStatus.Text = JoinStatusMessages(messages);
	}

	private void buttonDeleteProfile_Click(object? sender, EventArgs e)
	{
		if (listProfiles.SelectedItem is not DisplayProfile profile)
		{
			return;
		}

		// Removed before saving, and added back at the end of the list if the write fails.
		profiles.Remove(profile);
		if (!TrySaveProfiles(out string saveError))
		{
			profiles.Add(profile);
			RefreshProfilesList();
			labelStatus.Text = TF("StatusProfileDeleteFailed", "删除方案失败：{0}", saveError);
			return;
		}

		RefreshProfilesList();
		labelStatus.Text = T("StatusProfileDeleted", "已删除方案");
	}

	private void listProfiles_SelectedIndexChanged(object? sender, EventArgs e)
	{
		if (listProfiles.SelectedItem is not DisplayProfile profile)
		{
			return;
		}

		if (!string.IsNullOrWhiteSpace(profile.TargetDisplayDeviceName))
		{
			// Only sets the controls; nothing is applied until a button is pressed.
			TrySelectDisplayOption(profile.TargetDisplayDeviceName);
		}

		checkScaleAllDisplays.Checked = profile.ApplyScaleToAllDisplays;
		TrySelectResolutionOption(profile.Width, profile.Height);
		TrySelectScaleOption(profile.ScalePercent, addIfMissing: true);
		textProfileName.Text = profile.Name;
		labelStatus.Text = TF("StatusProfileSelected", "已选择方案：{0}", profile.Name);
	}

	private void buttonRestartExplorer_Click(object? sender, EventArgs e)
	{
		try
		{
			// Every explorer process is ended, with a wait of up to 5 seconds each, before one new
			// shell is started. Any exception ends in the failure status message.
			foreach (Process process in Process.GetProcessesByName("explorer"))
			{
				using (process)
				{
					process.Kill();
					process.WaitForExit(5000);
				}
			}

			Process.Start(new ProcessStartInfo("explorer.exe")
			{
				UseShellExecute = true
			})?.Dispose();
			labelStatus.Text = T("StatusExplorerRestarted", "资源管理器已重启");
		}
		catch (Exception ex)
		{
			labelStatus.Text = TF("StatusExplorerRestartFailed", "重启失败：{0}", ex.Message);
		}
	}

	private void LoadProfiles()
	{
		// Starts empty, so a missing file means no profiles.
		profiles = [];
		if (File.Exists(profilesPath))
		{
			try
			{
				string json = File.ReadAllText(profilesPath);
				// Property names match case-insensitively. A file holding JSON null leaves the
				// list empty.
				List<DisplayProfile>? loaded = System.Text.Json.JsonSerializer.Deserialize<List<DisplayProfile>>(json, new System.Text.Json.JsonSerializerOptions
				{
					PropertyNameCaseInsensitive = true
				});
				if (loaded is not null)
				{
					profiles = loaded;
				}
			}
			catch (Exception ex)
			{
				// An unreadable or malformed file leaves an empty list and a status message. The
				// file itself is not touched until the next save.
				profiles = [];
				labelStatus.Text = TF("StatusProfilesLoadFailed", "读取方案失败：{0}", ex.Message);
			}
		}

		RefreshProfilesList();
	}

	private bool TrySaveProfiles(out string errorMessage)
	{
		try
		{
			string? folder = Path.GetDirectoryName(profilesPath);
			if (!string.IsNullOrWhiteSpace(folder) && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			// The whole list is written each time, indented so it can be edited by hand.
			string json = System.Text.Json.JsonSerializer.Serialize(profiles, new System.Text.Json.JsonSerializerOptions
			{
				WriteIndented = true
			});
			File.WriteAllText(profilesPath, json);
			errorMessage = string.Empty;
			return true;
		}
		catch (Exception ex)
		{
			errorMessage = ex.Message;
			return false;
		}
	}

	private void RefreshProfilesList()
	{
		// Setting DataSource to the same list instance would not rebind, so it is cleared first.
		listProfiles.DataSource = null;
		listProfiles.DataSource = profiles;
		listProfiles.DisplayMember = nameof(DisplayProfile.Name);
	}

	private bool TryGetSelectedResolution(out int width, out int height)
	{
		width = 0;
		height = 0;
		string? text = comboResolution.SelectedItem as string;
		if (string.IsNullOrWhiteSpace(text))
		{
			return false;
		}

		// Parses the text made by FormatResolutionText: 1920 x 1080 gives 1920 and 1080.
		string[] parts = text.Split(new[] { " x " }, StringSplitOptions.None);
		if (parts.Length != 2)
		{
			return false;
		}

		if (!int.TryParse(parts[0], out width))
		{
			return false;
		}

		if (!int.TryParse(parts[1], out height))
		{
			return false;
		}

		return true;
	}

	private bool TryGetSelectedScale(out int scalePercent)
	{
		scalePercent = 0;
		string? text = comboScale.SelectedItem as string;
		if (string.IsNullOrWhiteSpace(text))
		{
			return false;
		}

		// Strips the percent sign, so 125% parses to 125.
		text = text.Replace("%", string.Empty).Trim();
		return int.TryParse(text, out scalePercent);
	}

	private bool TrySelectResolutionOption(int width, int height)
	{
		string target = FormatResolutionText(width, height);
		// Unlike scale, a resolution is never added, so false means the current display does not
		// offer that size.
		if (!comboResolution.Items.Contains(target))
		{
			return false;
		}

		comboResolution.SelectedItem = target;
		return string.Equals(comboResolution.SelectedItem as string, target, StringComparison.OrdinalIgnoreCase);
	}

	private bool TrySelectScaleOption(int scalePercent, bool addIfMissing)
	{
		string target = FormatScaleText(scalePercent);
		// Items are compared as strings, so the text must be formatted exactly as FormatScaleText
		// does it.
		if (!comboScale.Items.Contains(target))
		{
			if (!addIfMissing)
			{
				return false;
			}

			comboScale.Items.Add(target);
		}

		comboScale.SelectedItem = target;
		return string.Equals(comboScale.SelectedItem as string, target, StringComparison.OrdinalIgnoreCase);
	}

	private List<string> ApplyCurrentSelections()
	{
		DisplayOption? display = GetSelectedDisplay();
		bool hasResolution = TryGetSelectedResolution(out int width, out int height);
		bool hasScale = TryGetSelectedScale(out int scalePercent);
		List<string> messages = [];
		// Resolution is applied only to the selected display. Scale goes to that display or, with
		// the box ticked, to every listed display.
		if (display is null)
		{
			messages.Add(T("StatusDisplaySelectionRequired", "请先选择要操作的显示器"));
			return messages;
		}

		if (hasResolution)
		{
			// ApplyResolution leaves its message empty on success, so the success text is added
			// here.
			if (ApplyResolution(display, width, height, out string resolutionMessage))
			{
				messages.Add(T("StatusResolutionApplied", "分辨率已应用"));
			}
			else
			{
				messages.Add(resolutionMessage);
			}
		}

		if (hasScale)
		{
			if (checkScaleAllDisplays.Checked)
			{
				// Each display is compared with its own current scale and skipped when they are
				// equal. Each message gets the display's short name so the messages can be told
				// apart.
				foreach (DisplayOption target in displayOptions)
				{
					int targetCurrentScale = GetSystemScalePercent(target);
					if (scalePercent == targetCurrentScale)
					{
						messages.Add(PrefixDisplayMessage(target, T("StatusScaleUnchanged", "缩放未变化")));
						continue;
					}

					TrySetScalePercent(target, scalePercent, out string targetMessage);
					messages.Add(PrefixDisplayMessage(target, targetMessage));
				}
			}
			else
			{
				int currentScale = GetSystemScalePercent(display);
				if (scalePercent == currentScale)
				{
					messages.Add(T("StatusScaleUnchanged", "缩放未变化"));
				}
				else
				{
					TrySetScalePercent(display, scalePercent, out string scaleMessage);
					messages.Add(scaleMessage);
				}
			}
		}

		// Rereads the real state, so the labels and combos show what the system accepted.
		RefreshCurrentDisplayInfo();
		return messages;
	}

	private string JoinStatusMessages(IEnumerable<string> messages)
	{
		List<string> cleaned = messages.Where(message => !string.IsNullOrWhiteSpace(message)).ToList();
		// Messages are joined with a full-width semicolon. An empty list means nothing was chosen.
		return cleaned.Count > 0 ? string.Join("；", cleaned) : T("StatusNoSelection", "未选择任何项");
	}

	private static string FormatResolutionText(int width, int height)
	{
		return $"{width} x {height}";
	}

	private static string FormatScaleText(int scalePercent)
	{
		return $"{scalePercent}%";
	}

	private string PrefixDisplayMessage(DisplayOption display, string message)
	{
		// The prefix is the localized short name, i.e. the DisplayShortFormat result for that
		// screen's number.
		return display.ShortName + ": " + message;
	}

	private (int Width, int Height) GetCurrentResolution(DisplayOption? display = null)
	{
		display ??= GetSelectedDisplay();
		DEVMODE current = CreateDevMode();
		// Returns 0 x 0 when there is no display or its current mode cannot be read.
		if (display is not null && EnumDisplaySettings(display.DeviceName, EnumCurrentSettings, ref current))
		{
			return ((int)current.dmPelsWidth, (int)current.dmPelsHeight);
		}

		return (0, 0);
	}

	private int GetSystemScalePercent(DisplayOption? display = null)
	{
		display ??= GetSelectedDisplay();
		// The per-source DisplayConfig value is preferred. A Current of 0 or less falls through to
		// the checks below.
		if (display is not null && display.HasDisplayConfigSource && TryGetDpiScalingInfo(display.AdapterId, display.SourceId, out DpiScalingInfo info))
		{
			if (info.Current > 0)
			{
				return info.Current;
			}
		}

		// The system DPI is used only for the primary display or when no display is known: 144 DPI
		// gives 144 * 100 / 96 = 150. Other displays without data report 100.
		if (display?.IsPrimary ?? true)
		{
			try
			{
				uint dpi = GetDpiForSystem();
				return (int)Math.Round(dpi * 100.0 / 96.0);
			}
			catch
			{
				using Graphics graphics = CreateGraphics();
				// The Graphics DPI uses the same conversion of 96 DPI per 100%.
				return (int)Math.Round(graphics.DpiX * 100.0 / 96.0);
			}
		}

		return 100;
	}

	private bool ApplyResolution(DisplayOption display, int width, int height, out string message)
	{
		DEVMODE mode = CreateDevMode();
		// Starting from the current mode keeps its other fields, and dmFields below marks only
		// width and height as changed.
		EnumDisplaySettings(display.DeviceName, EnumCurrentSettings, ref mode);
		mode.dmPelsWidth = (uint)width;
		mode.dmPelsHeight = (uint)height;
		mode.dmFields = DmPelsWidth | DmPelsHeight;
		// Stores the mode and applies it at once. On failure the returned code is shown.
		int result = ChangeDisplaySettingsEx(display.DeviceName, ref mode, IntPtr.Zero, CdsUpdateRegistry | CdsReset, IntPtr.Zero);
		if (result == DispChangeSuccessful)
		{
			message = string.Empty;
			return true;
		}

		message = TF("StatusResolutionApplyFailed", "分辨率应用失败，错误码：{0}", result);
		return false;
	}

	private bool TrySetScalePercent(DisplayOption display, int scalePercent, out string message)
	{
		return TrySetScalePercentViaDisplayConfig(display, scalePercent, out message);
	}

	private bool TrySetScalePercentViaDisplayConfig(DisplayOption display, int scalePercent, out string message)
	{
		// Without adapter and source ids, no scale request can be addressed.
		if (!display.HasDisplayConfigSource)
		{
			message = T("StatusDisplayInfoUnavailable", "无法获取显示设备信息");
			return false;
		}

		if (!TryGetDpiScalingInfo(display.AdapterId, display.SourceId, out DpiScalingInfo info))
		{
			message = T("StatusScaleReadFailed", "无法读取缩放信息");
			return false;
		}

		int target = scalePercent;
		// Values outside the display's range are clamped: 300% on a display whose maximum is 225%
		// becomes 225%.
		if (target < info.Minimum)
		{
			target = info.Minimum;
		}
		else if (target > info.Maximum)
		{
			target = info.Maximum;
		}

		// Both target and recommended must be DpiVals entries, because the step is the difference
		// of their indexes. Recommended 150 (index 2) and target 125 (index 1) send scaleRel -1.
		int targetIndex = Array.IndexOf(DpiVals, target);
		int recommendedIndex = Array.IndexOf(DpiVals, info.Recommended);
		if (targetIndex < 0 || recommendedIndex < 0)
		{
			message = T("StatusScaleUnsupported", "缩放值不受支持");
			return false;
		}

		DISPLAYCONFIG_SOURCE_DPI_SCALE_SET request = new()
		{
			header = new DISPLAYCONFIG_DEVICE_INFO_HEADER
			{
				type = (DISPLAYCONFIG_DEVICE_INFO_TYPE)DISPLAYCONFIG_DEVICE_INFO_TYPE_CUSTOM.DISPLAYCONFIG_DEVICE_INFO_SET_DPI_SCALE,
				size = (uint)Marshal.SizeOf<DISPLAYCONFIG_SOURCE_DPI_SCALE_SET>(),
				adapterId = display.AdapterId,
				id = display.SourceId
			},
			scaleRel = targetIndex - recommendedIndex
		};

		int result = DisplayConfigSetDeviceInfo(ref request);
		if (result != ErrorSuccess)
		{
			message = TF("StatusScaleApplyFailed", "缩放应用失败，错误码：{0}", result);
			return false;
		}

		// For the primary display, the new value is also written as AppliedDPI in the user's
		// registry.
		if (display.IsPrimary)
		{
			WriteAppliedDpiForPrimary(target);
		}

		// The success text notes that a shell restart may still be needed before the change shows.
		message = T("StatusScaleApplied", "缩放已应用，可能需要热重启");
		return true;
	}

	private bool TryGetPrimaryDisplaySource(out LUID adapterId, out uint sourceId)
	{
		adapterId = default;
		sourceId = 0;
		if (!TryGetPathsAndModes(out DISPLAYCONFIG_PATH_INFO[] paths, out DISPLAYCONFIG_MODE_INFO[] modes))
		{
			return false;
		}

		if (paths.Length == 0)
		{
			return false;
		}

		Rectangle? primaryBounds = Screen.PrimaryScreen?.Bounds;
		if (primaryBounds.HasValue)
		{
			foreach (DISPLAYCONFIG_PATH_INFO path in paths)
			{
				if (!TryGetSourceMode(path, modes, out DISPLAYCONFIG_SOURCE_MODE sourceMode))
				{
					continue;
				}

				if (sourceMode.position.x == primaryBounds.Value.X
					&& sourceMode.position.y == primaryBounds.Value.Y)
				{
					adapterId = path.sourceInfo.adapterId;
					sourceId = path.sourceInfo.id;
					return true;
				}
			}
		}

		foreach (DISPLAYCONFIG_PATH_INFO path in paths)
		{
			if (!TryGetSourceMode(path, modes, out DISPLAYCONFIG_SOURCE_MODE sourceMode))
			{
				continue;
			}

			if (sourceMode.position.x == 0 && sourceMode.position.y == 0)
			{
				adapterId = path.sourceInfo.adapterId;
				sourceId = path.sourceInfo.id;
				return true;
			}
		}

		DISPLAYCONFIG_PATH_INFO fallback = paths[0];
		adapterId = fallback.sourceInfo.adapterId;
		sourceId = fallback.sourceInfo.id;
		return true;
	}

	private bool TryGetPathsAndModes(out DISPLAYCONFIG_PATH_INFO[] paths, out DISPLAYCONFIG_MODE_INFO[] modes)
	{
		paths = [];
		modes = [];
		// Zero paths counts as failure, so callers never get a true result with empty arrays.
		if (GetDisplayConfigBufferSizes(QdcOnlyActivePaths, out uint pathCount, out uint modeCount) != ErrorSuccess || pathCount == 0)
		{
			return false;
		}

		paths = new DISPLAYCONFIG_PATH_INFO[pathCount];
		modes = new DISPLAYCONFIG_MODE_INFO[modeCount];
		if (QueryDisplayConfig(QdcOnlyActivePaths, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero) != ErrorSuccess)
		{
			return false;
		}

		// QueryDisplayConfig may use fewer entries than were allocated, so the arrays are trimmed
		// to the returned counts.
		if (paths.Length != pathCount)
		{
			Array.Resize(ref paths, (int)pathCount);
		}

		if (modes.Length != modeCount)
		{
			Array.Resize(ref modes, (int)modeCount);
		}

		return true;
	}

	private bool TryGetSourceMode(DISPLAYCONFIG_PATH_INFO path, DISPLAYCONFIG_MODE_INFO[] modes, out DISPLAYCONFIG_SOURCE_MODE sourceMode)
	{
		sourceMode = default;
		if (path.sourceInfo.modeInfoIdx == uint.MaxValue || path.sourceInfo.modeInfoIdx >= modes.Length)
		{
			return false;
		}

		DISPLAYCONFIG_MODE_INFO info = modes[path.sourceInfo.modeInfoIdx];
		if (info.infoType != DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE)
		{
			return false;
		}

		sourceMode = info.modeInfo.sourceMode;
		return true;
	}

	private bool TryGetSourceDeviceName(LUID adapterId, uint sourceId, out string? deviceName)
	{
		DISPLAYCONFIG_SOURCE_DEVICE_NAME request = new()
		{
			header = new DISPLAYCONFIG_DEVICE_INFO_HEADER
			{
				type = DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME,
				size = (uint)Marshal.SizeOf<DISPLAYCONFIG_SOURCE_DEVICE_NAME>(),
				adapterId = adapterId,
				id = sourceId
			}
		};

		int result = DisplayConfigGetDeviceInfo(ref request);
		// The inline buffer can carry trailing nulls. They are trimmed before the name is compared
		// with Screen.DeviceName.
		deviceName = result == ErrorSuccess ? request.viewGdiDeviceName?.TrimEnd('\0') ?? string.Empty : string.Empty;
		return result == ErrorSuccess && !string.IsNullOrWhiteSpace(deviceName);
	}

	private bool TryGetDpiScalingInfo(LUID adapterId, uint sourceId, out DpiScalingInfo info)
	{
		info = default;
		DISPLAYCONFIG_SOURCE_DPI_SCALE_GET request = new()
		{
			header = new DISPLAYCONFIG_DEVICE_INFO_HEADER
			{
				type = (DISPLAYCONFIG_DEVICE_INFO_TYPE)DISPLAYCONFIG_DEVICE_INFO_TYPE_CUSTOM.DISPLAYCONFIG_DEVICE_INFO_GET_DPI_SCALE,
				size = (uint)Marshal.SizeOf<DISPLAYCONFIG_SOURCE_DPI_SCALE_GET>(),
				adapterId = adapterId,
				id = sourceId
			}
		};

		if (DisplayConfigGetDeviceInfo(ref request) != ErrorSuccess)
		{
			return false;
		}

		// The current step is clamped into the range from min to max before mapping.
		int current = request.curScaleRel;
		if (current < request.minScaleRel)
		{
			current = request.minScaleRel;
		}
		else if (current > request.maxScaleRel)
		{
			current = request.maxScaleRel;
		}

		// Steps become DpiVals indexes by adding |min|, so the recommended step lands at index
		// absMin. For min -2, cur 1 and max 3: absMin is 2 and total is 5, giving Recommended 150,
		// Current 175, Maximum 225 and Minimum DpiVals[0] = 100.
		int absMin = Math.Abs(request.minScaleRel);
		int total = absMin + request.maxScaleRel;
		// A range that reaches past the table's last entry returns false before any indexing.
		if (total >= DpiVals.Length)
		{
			return false;
		}

		info.Current = DpiVals[absMin + current];
		info.Recommended = DpiVals[absMin];
		info.Maximum = DpiVals[total];
		info.Minimum = DpiVals[absMin + request.minScaleRel];
		return true;
	}

	private void WriteAppliedDpiForPrimary(int dpiPercent)
	{
		// A missing key or any registry error is ignored, since the scale change itself has
		// already succeeded.
		try
		{
			using Microsoft.Win32.RegistryKey? key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop\WindowMetrics", writable: true);
			if (key is null)
			{
				return;
			}

			// The percentage is stored as DPI: 125% gives 120 and 175% gives 168.
			int appliedDpi = (int)Math.Round(dpiPercent * 96.0 / 100.0);
			key.SetValue("AppliedDPI", appliedDpi, Microsoft.Win32.RegistryValueKind.DWord);
		}
		catch
		{
		}
	}

	private static DEVMODE CreateDevMode()
	{
		// dmSize must be set before EnumDisplaySettings or ChangeDisplaySettingsEx, so the API
		// knows the struct size.
		return new DEVMODE { dmSize = (ushort)Marshal.SizeOf<DEVMODE>() };
	}

	/// <summary>
	/// Name is shown in the combo. Path is empty for the entry listed when no ini files exist.
	/// </summary>
	private sealed class LanguageOption
	{
		public LanguageOption(string name, string path)
		{
			Name = name;
			Path = path;
		}

		public string Name { get; }

		public string Path { get; }

		public override string ToString() => Name;
	}

	/// <summary>
	/// One row of the display combo. It holds the GDI device name for resolution calls and the
	/// DisplayConfig ids for scale calls.
	/// </summary>
	private sealed class DisplayOption
	{
		public DisplayOption(int index, string deviceName, string shortName, string displayName, bool isPrimary, bool hasDisplayConfigSource, LUID adapterId, uint sourceId)
		{
			Index = index;
			DeviceName = deviceName;
			ShortName = shortName;
			DisplayName = displayName;
			IsPrimary = isPrimary;
			HasDisplayConfigSource = hasDisplayConfigSource;
			AdapterId = adapterId;
			SourceId = sourceId;
		}

		public int Index { get; }

		public string DeviceName { get; }

		public string ShortName { get; }

		public string DisplayName { get; }

		public bool IsPrimary { get; }

		public bool HasDisplayConfigSource { get; }

		public LUID AdapterId { get; }

		public uint SourceId { get; }

		public override string ToString() => DisplayName;
	}

	private readonly struct DisplaySourceInfo
	{
		public DisplaySourceInfo(LUID adapterId, uint sourceId)
		{
			AdapterId = adapterId;
			SourceId = sourceId;
		}

		public LUID AdapterId { get; }

		public uint SourceId { get; }
	}

	/// <summary>
	/// Scale values already converted to percentages through DpiVals.
	/// </summary>
	private struct DpiScalingInfo
	{
		public int Minimum;
		public int Maximum;
		public int Current;
		public int Recommended;
	}

	/// <summary>
	/// Serialized to profiles.json. The device name selects the target display, and the display
	/// name only appears in status messages.
	/// </summary>
	private sealed class DisplayProfile
	{
		public string Name { get; set; } = string.Empty;

		public int Width { get; set; }

		public int Height { get; set; }

		public int ScalePercent { get; set; }

		public string? TargetDisplayDeviceName { get; set; }

		public string? TargetDisplayName { get; set; }

		public bool ApplyScaleToAllDisplays { get; set; }
	}
}
