/*
 * Drives Form1 as Program creates it: shown, its private controls reached by reflection and its
 * buttons pressed by PerformClick. Each driver has its own copy of the display stand-in's state
 * file and its own XDG_CONFIG_HOME, where Mono puts ApplicationData and so profiles.json.
 */
using System.Reflection;

namespace ResScale.Tests;

public sealed class FormDriver : IDisposable
{
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "resscale-" + Guid.NewGuid().ToString("N"));
	public readonly Form1 Form;

	/// <summary>
	/// editDisplays changes the sample state before the form starts; profilesJson, when given, is
	/// the profiles.json that the form finds at start.
	/// </summary>
	public FormDriver(Func<string, string>? editDisplays = null, string? profilesJson = null)
	{
		string sample = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "displays.txt"));
		Directory.CreateDirectory(Path.GetDirectoryName(ProfilesPath)!);
		File.WriteAllText(DisplaysPath, editDisplays?.Invoke(sample) ?? sample);
		if (profilesJson is not null)
		{
			File.WriteAllText(ProfilesPath, profilesJson);
		}

		Environment.SetEnvironmentVariable("RESSCALE_DISPLAYS", DisplaysPath);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
		Form = new Form1();
		Form.Show();
	}

	public string DisplaysPath => Path.Combine(Folder, "displays.txt");

	public string ProfilesPath => Path.Combine(Folder, "ResScale", "profiles.json");

	public string Status => Text("labelStatus");

	public T Get<T>(string field) => (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Form)!;

	public string Text(string control) => Get<Control>(control).Text;

	public void Click(string button) => Get<Button>(button).PerformClick();

	public string[] Items(string list) => Get<ListControl>(list) switch
	{
		ComboBox combo => combo.Items.Cast<object>().Select(combo.GetItemText).ToArray(),
		ListBox box => box.Items.Cast<object>().Select(box.GetItemText).ToArray(),
		_ => [],
	};

	public object? Call(string method, params object?[] args) => typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(arg => arg!.GetType()).ToArray(), null)!.Invoke(Form, args);

	public void Choose(string combo, string item) => Get<ComboBox>(combo).SelectedItem = item;

	/// <summary>The stand-in's stored line for display N: x y mode min-step cur-step max-step name.</summary>
	public string StoredDisplay(int index) => File.ReadAllLines(DisplaysPath).Where(line => line.StartsWith("display ")).ElementAt(index);

	public static string Profile(string name, int width, int height, int scale, string device, bool all = false) =>
		$"{{\"Name\":\"{name}\",\"Width\":{width},\"Height\":{height},\"ScalePercent\":{scale},\"TargetDisplayDeviceName\":\"{device}\",\"TargetDisplayName\":\"{name} screen\",\"ApplyScaleToAllDisplays\":{(all ? "true" : "false")}}}";

	public void Dispose()
	{
		Form.Dispose();
		Directory.Delete(Folder, recursive: true);
	}
}
