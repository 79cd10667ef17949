/*
 * Loads interface text from ini files next to the executable and applies it to the form. On load,
 * the language list is built first and the chosen file is parsed into the texts dictionary. Only
 * then are the scale, display and profile lists filled, because their labels come from T and TF.
 * Every lookup has an inline fallback, and a missing or empty file falls back to the built-in
 * table, so the form always has text.
 */
using System.Globalization;
using System.Text;

namespace ResScale;

public partial class Form1
{
	/// <summary>
	/// Current key-to-text table, case-insensitive. It is replaced whole each time
	/// ApplyLocalization runs.
	/// </summary>
	private Dictionary<string, string> texts = new(StringComparer.OrdinalIgnoreCase);
	private List<LanguageOption> languageOptions = [];
	private List<DisplayOption> displayOptions = [];

	private void Form1_Load(object? sender, EventArgs e)
	{
		// Order matters. Languages must be bound before ApplyLocalization reads the combo's
		// selection. Scale options must exist before the display refresh tries to select the
		// current scale. RefreshCurrentDisplayInfo runs last, so the combos end on the real
		// current mode.
		LoadLanguages();
		ApplyLocalization();
		PopulateScaleOptions();
		RefreshDisplayOptions();
		LoadProfiles();
		RefreshCurrentDisplayInfo();
	}

	private void comboLanguage_SelectedIndexChanged(object? sender, EventArgs e)
	{
		// Binding the DataSource in LoadLanguages raises this event, and the flag keeps those
		// events from reapplying text halfway through the binding.
		if (languageLoading)
		{
			return;
		}

		ApplyLocalization();
		// Display names are built from localized formats, so the list is rebuilt with the new text
		// while keeping the same device selected.
		RefreshDisplayOptions(preserveSelection: true);
	}

	private void LoadLanguages()
	{
		languageLoading = true;

		string baseDir = AppContext.BaseDirectory;
		string[] files = Directory.Exists(baseDir) ? Directory.GetFiles(baseDir, "*.ini") : [];
		// Each ini file becomes an option named after its file name, so en-us.ini appears as
		// en-us. Options are sorted case-insensitively.
		languageOptions = files
			.Select(path => new LanguageOption(Path.GetFileNameWithoutExtension(path), path))
			.OrderBy(option => option.Name, StringComparer.OrdinalIgnoreCase)
			.ToList();

		comboLanguage.DataSource = null;
		if (languageOptions.Count == 0)
		{
			// With no ini files, a single zh-cn entry with an empty path is listed. That path
			// names no file, so LoadLocalization goes on to the culture search and then the
			// built-in texts.
			languageOptions = [new LanguageOption("zh-cn", string.Empty)];
		}

		comboLanguage.DataSource = languageOptions;
		comboLanguage.DisplayMember = nameof(LanguageOption.Name);
		comboLanguage.ValueMember = nameof(LanguageOption.Path);

		string preferredPath = GetPreferredLanguagePath(languageOptions);
		LanguageOption selected = languageOptions.FirstOrDefault(option => string.Equals(option.Path, preferredPath, StringComparison.OrdinalIgnoreCase))
			?? languageOptions.First();
		comboLanguage.SelectedItem = selected;

		// With only one choice there is nothing to switch, so the combo is disabled.
		comboLanguage.Enabled = languageOptions.Count > 1;
		languageLoading = false;
	}

	private void ApplyLocalization()
	{
		string? selectedPath = (comboLanguage.SelectedItem as LanguageOption)?.Path;
		texts = LoadLocalization(selectedPath);

		Text = T("FormTitle", "ResScale - v2026.051301");
		labelCurrentResolution.Text = T("CurrentResolutionLabel", "当前分辨率：");
		labelCurrentScale.Text = T("CurrentScaleLabel", "当前缩放：");
		labelLanguage.Text = T("LanguageLabel", "语言:");
		labelDisplay.Text = T("DisplayLabel", "显示器:");
		buttonApply.Text = T("ApplyButton", "应用");
		buttonRestartExplorer.Text = T("RestartExplorerButton", "热重启");
		textProfileName.PlaceholderText = T("ProfileNamePlaceholder", "方案名称");
		buttonSave.Text = T("SaveProfileButton", "保存方案");
		buttonApplyProfile.Text = T("ApplyProfileButton", "切换方案");
		buttonDeleteProfile.Text = T("DeleteProfileButton", "删除方案");
		checkScaleAllDisplays.Text = T("ScaleAllDisplaysLabel", "缩放应用到所有屏幕");
		labelStatus.Text = T("StatusReady", "就绪");
		toolTipRestart.SetToolTip(buttonRestartExplorer, T("RestartExplorerTip", "如果有问题可以尝试热重启,会重启explorer.exe进程,请注意保存当前正在编辑的其他文档等等.."));
	}

	private string T(string key, string fallback)
	{
		// A missing key and a blank value both yield the fallback, so a partly translated file
		// still fills every control.
		return texts.TryGetValue(key, out string? value) && !string.IsNullOrWhiteSpace(value)
			? value
			: fallback;
	}

	private string TF(string key, string fallback, params object[] args)
	{
		// A translated format may use no placeholder index beyond the arguments the call passes,
		// or string.Format throws FormatException.
		return string.Format(T(key, fallback), args);
	}

	private Dictionary<string, string> LoadLocalization()
	{
		return LoadLocalization(null);
	}

	private Dictionary<string, string> LoadLocalization(string? languagePath)
	{
		// An explicit path to an existing file wins; otherwise the culture chain below is tried.
		if (!string.IsNullOrWhiteSpace(languagePath) && File.Exists(languagePath))
		{
			return LoadIni(languagePath);
		}

		string baseDir = AppContext.BaseDirectory;
		List<string> iniNames = [];

		// For a UI culture of en-US the search is en-us.ini, then en.ini, then zh-cn.ini. Distinct
		// drops the repeated name when the culture is zh-CN itself.
		string cultureName = CultureInfo.CurrentUICulture.Name.ToLowerInvariant();
		if (!string.IsNullOrWhiteSpace(cultureName))
		{
			iniNames.Add(cultureName + ".ini");
		}

		string twoLetters = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
		if (!string.IsNullOrWhiteSpace(twoLetters))
		{
			iniNames.Add(twoLetters + ".ini");
		}

		iniNames.Add("zh-cn.ini");

		foreach (string name in iniNames.Distinct(StringComparer.OrdinalIgnoreCase))
		{
			string path = Path.Combine(baseDir, name);
			if (File.Exists(path))
			{
				return LoadIni(path);
			}
		}

		return DefaultTexts();
	}

	private string GetPreferredLanguagePath(IReadOnlyList<LanguageOption> options)
	{
		// Maps option names to paths so that the same culture order as in LoadLocalization picks
		// the starting language.
		Dictionary<string, string> optionMap = options.ToDictionary(option => option.Name, option => option.Path, StringComparer.OrdinalIgnoreCase);

		string cultureName = CultureInfo.CurrentUICulture.Name.ToLowerInvariant();
		if (!string.IsNullOrWhiteSpace(cultureName) && optionMap.TryGetValue(cultureName, out string? byCulture))
		{
			return byCulture;
		}

		string twoLetters = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
		if (!string.IsNullOrWhiteSpace(twoLetters) && optionMap.TryGetValue(twoLetters, out string? byTwoLetter))
		{
			return byTwoLetter;
		}

		if (optionMap.TryGetValue("zh-cn", out string? fallback))
		{
			return fallback;
		}

		// LoadLanguages always passes at least one option, so index 0 exists.
		return options[0].Path;
	}

	private Dictionary<string, string> LoadIni(string path)
	{
		Dictionary<string, string> data = new(StringComparer.OrdinalIgnoreCase);
		string currentSection = string.Empty;

		foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
		{
			string line = rawLine.Trim();
			// Lines are trimmed first, so indented comments and whitespace-only lines are skipped
			// too.
			if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal) || line.StartsWith(";", StringComparison.Ordinal))
			{
				continue;
			}

			// Length > 2 rejects an empty [] header. Such a line has no '=' and is skipped further
			// down.
			if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal) && line.Length > 2)
			{
				currentSection = line[1..^1].Trim();
				continue;
			}

			int split = line.IndexOf('=');
			// Skips lines with no '=' and lines that start with it, which would give an empty key.
			// Only the first '=' splits the line, so values may contain more of them.
			if (split <= 0)
			{
				continue;
			}

			string key = line[..split].Trim();
			string value = line[(split + 1)..].Trim();
			// Under [Main], ApplyButton=Apply is stored as Main.ApplyButton. T asks for plain
			// keys, so any text the form uses must come before every section header.
			if (currentSection.Length > 0)
			{
				key = currentSection + "." + key;
			}

			// A repeated key keeps its last value.
			data[key] = value;
		}

		// A file with no usable entries behaves as if there were no file.
		return data.Count > 0 ? data : DefaultTexts();
	}

	private Dictionary<string, string> DefaultTexts()
	{
		// Built-in table holding the same strings as the inline fallbacks. It is used when no ini
		// file yields entries.
		return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["FormTitle"] = "ResScale - v2026.051301",
			["LanguageLabel"] = "语言:",
			["DisplayLabel"] = "显示器:",
			["ScaleAllDisplaysLabel"] = "缩放应用到所有屏幕",
			["DisplayShortFormat"] = "屏幕{0}",
			["DisplayPrimarySuffix"] = " - 主屏",
			["CurrentResolutionLabel"] = "当前分辨率：",
			["CurrentScaleLabel"] = "当前缩放：",
			["CurrentResolutionFormat"] = "当前分辨率：{0} x {1}",
			["CurrentScaleFormat"] = "当前缩放：{0}%",
			["ApplyButton"] = "应用",
			["RestartExplorerButton"] = "热重启",
			["RestartExplorerTip"] = "如果有问题可以尝试热重启,会重启explorer.exe进程,请注意保存当前正在编辑的其他文档等等..",
			["ProfileNamePlaceholder"] = "方案名称",
			["SaveProfileButton"] = "保存方案",
			["ApplyProfileButton"] = "切换方案",
			["DeleteProfileButton"] = "删除方案",
			["StatusReady"] = "就绪",
			["StatusNoSelection"] = "未选择任何项",
			["StatusResolutionApplied"] = "分辨率已应用",
			["StatusResolutionApplyFailed"] = "分辨率应用失败，错误码：{0}",
			["StatusScaleUnchanged"] = "缩放未变化",
			["StatusScaleApplied"] = "缩放已应用，可能需要热重启",
			["StatusScaleUnsupported"] = "缩放值不受支持",
			["StatusDisplayInfoUnavailable"] = "无法获取显示设备信息",
			["StatusDisplaySelectionRequired"] = "请先选择要操作的显示器",
			["StatusScaleReadFailed"] = "无法读取缩放信息",
			["StatusScaleApplyFailed"] = "缩放应用失败，错误码：{0}",
			["StatusProfileSaved"] = "已保存方案：{0}",
			["StatusProfileDeleted"] = "已删除方案",
			["StatusProfileSelected"] = "已选择方案：{0}",
			["StatusProfileSaveFailed"] = "保存方案失败：{0}",
			["StatusProfileDeleteFailed"] = "删除方案失败：{0}",
			["StatusProfilesLoadFailed"] = "读取方案失败：{0}",
			["StatusProfileDisplayUnavailable"] = "方案中的目标显示器当前不可用：{0}",
			["StatusProfileResolutionUnavailable"] = "方案中的分辨率当前不可用：{0} x {1}",
			["StatusProfileScaleUnsupported"] = "方案中的缩放值当前不受支持：{0}%",
			["StatusExplorerRestarted"] = "资源管理器已重启",
			["StatusExplorerRestartFailed"] = "重启失败：{0}"
		};
	}
}
