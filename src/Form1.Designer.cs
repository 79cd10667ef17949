namespace ResScale;

partial class Form1
{
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
		labelCurrentResolution = new Label();
		labelCurrentScale = new Label();
		comboResolution = new ComboBox();
		comboScale = new ComboBox();
		buttonApply = new Button();
		buttonRestartExplorer = new Button();
		textProfileName = new TextBox();
		buttonSave = new Button();
		listProfiles = new ListBox();
		buttonApplyProfile = new Button();
		buttonDeleteProfile = new Button();
		labelStatus = new Label();
		labelLanguage = new Label();
		comboLanguage = new ComboBox();
		labelDisplay = new Label();
		comboDisplay = new ComboBox();
		checkScaleAllDisplays = new CheckBox();
		toolTipRestart = new ToolTip(components);
		SuspendLayout();
		// 
		// labelCurrentResolution
		// 
		labelCurrentResolution.AutoSize = true;
		labelCurrentResolution.Location = new Point(20, 20);
		labelCurrentResolution.Name = "labelCurrentResolution";
		labelCurrentResolution.Size = new Size(80, 17);
		labelCurrentResolution.TabIndex = 0;
		labelCurrentResolution.Text = "当前分辨率：";
		// 
		// labelCurrentScale
		// 
		labelCurrentScale.AutoSize = true;
		labelCurrentScale.Location = new Point(20, 50);
		labelCurrentScale.Name = "labelCurrentScale";
		labelCurrentScale.Size = new Size(68, 17);
		labelCurrentScale.TabIndex = 1;
		labelCurrentScale.Text = "当前缩放：";
		// 
		// comboResolution
		// 
		comboResolution.DropDownStyle = ComboBoxStyle.DropDownList;
		comboResolution.FormattingEnabled = true;
		comboResolution.Location = new Point(20, 165);
		comboResolution.Name = "comboResolution";
		comboResolution.Size = new Size(160, 25);
		comboResolution.TabIndex = 5;
		// 
		// comboScale
		// 
		comboScale.DropDownStyle = ComboBoxStyle.DropDownList;
		comboScale.FormattingEnabled = true;
		comboScale.Location = new Point(200, 165);
		comboScale.Name = "comboScale";
		comboScale.Size = new Size(120, 25);
		comboScale.TabIndex = 6;
		// 
		// buttonApply
		// 
		buttonApply.FlatStyle = FlatStyle.Popup;
		buttonApply.Location = new Point(340, 165);
		buttonApply.Name = "buttonApply";
		buttonApply.Size = new Size(80, 25);
		buttonApply.TabIndex = 7;
		buttonApply.Text = "应用";
		buttonApply.UseVisualStyleBackColor = true;
		buttonApply.Click += buttonApply_Click;
		// 
		// buttonRestartExplorer
		// 
		buttonRestartExplorer.FlatStyle = FlatStyle.Popup;
		buttonRestartExplorer.Location = new Point(340, 205);
		buttonRestartExplorer.Name = "buttonRestartExplorer";
		buttonRestartExplorer.Size = new Size(80, 25);
		buttonRestartExplorer.TabIndex = 10;
		buttonRestartExplorer.Text = "热重启";
		buttonRestartExplorer.UseVisualStyleBackColor = true;
		buttonRestartExplorer.Click += buttonRestartExplorer_Click;
		// 
		// textProfileName
		// 
		textProfileName.BorderStyle = BorderStyle.FixedSingle;
		textProfileName.Location = new Point(20, 205);
		textProfileName.Name = "textProfileName";
		textProfileName.PlaceholderText = "方案名称";
		textProfileName.Size = new Size(200, 23);
		textProfileName.TabIndex = 8;
		// 
		// buttonSave
		// 
		buttonSave.FlatStyle = FlatStyle.Popup;
		buttonSave.Location = new Point(240, 205);
		buttonSave.Name = "buttonSave";
		buttonSave.Size = new Size(80, 25);
		buttonSave.TabIndex = 9;
		buttonSave.Text = "保存方案";
		buttonSave.UseVisualStyleBackColor = true;
		buttonSave.Click += buttonSave_Click;
		// 
		// listProfiles
		// 
		listProfiles.FormattingEnabled = true;
		listProfiles.Location = new Point(20, 245);
		listProfiles.Name = "listProfiles";
		listProfiles.Size = new Size(300, 174);
		listProfiles.TabIndex = 11;
		listProfiles.SelectedIndexChanged += listProfiles_SelectedIndexChanged;
		// 
		// buttonApplyProfile
		// 
		buttonApplyProfile.FlatStyle = FlatStyle.Popup;
		buttonApplyProfile.Location = new Point(340, 245);
		buttonApplyProfile.Name = "buttonApplyProfile";
		buttonApplyProfile.Size = new Size(80, 34);
		buttonApplyProfile.TabIndex = 12;
		buttonApplyProfile.Text = "切换方案";
		buttonApplyProfile.UseVisualStyleBackColor = true;
		buttonApplyProfile.Click += buttonApplyProfile_Click;
		// 
		// buttonDeleteProfile
		// 
		buttonDeleteProfile.FlatStyle = FlatStyle.Popup;
		buttonDeleteProfile.Location = new Point(340, 285);
		buttonDeleteProfile.Name = "buttonDeleteProfile";
		buttonDeleteProfile.Size = new Size(80, 34);
		buttonDeleteProfile.TabIndex = 13;
		buttonDeleteProfile.Text = "删除方案";
		buttonDeleteProfile.UseVisualStyleBackColor = true;
		buttonDeleteProfile.Click += buttonDeleteProfile_Click;
		// 
		// labelStatus
		// 
		labelStatus.Location = new Point(20, 442);
		labelStatus.Name = "labelStatus";
		labelStatus.Size = new Size(310, 24);
		labelStatus.TabIndex = 14;
		labelStatus.Text = "就绪";
		// 
		// labelLanguage
		// 
		labelLanguage.AutoSize = true;
		labelLanguage.Location = new Point(340, 382);
		labelLanguage.Name = "labelLanguage";
		labelLanguage.Size = new Size(35, 17);
		labelLanguage.TabIndex = 15;
		labelLanguage.Text = "语言:";
		// 
		// comboLanguage
		// 
		comboLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
		comboLanguage.FormattingEnabled = true;
		comboLanguage.Location = new Point(340, 402);
		comboLanguage.Name = "comboLanguage";
		comboLanguage.Size = new Size(80, 25);
		comboLanguage.TabIndex = 16;
		comboLanguage.SelectedIndexChanged += comboLanguage_SelectedIndexChanged;
		// 
		// labelDisplay
		// 
		labelDisplay.AutoSize = true;
		labelDisplay.Location = new Point(20, 82);
		labelDisplay.Name = "labelDisplay";
		labelDisplay.Size = new Size(56, 17);
		labelDisplay.TabIndex = 2;
		labelDisplay.Text = "显示器：";
		// 
		// comboDisplay
		// 
		comboDisplay.DropDownStyle = ComboBoxStyle.DropDownList;
		comboDisplay.FormattingEnabled = true;
		comboDisplay.Location = new Point(20, 102);
		comboDisplay.Name = "comboDisplay";
		comboDisplay.Size = new Size(300, 25);
		comboDisplay.TabIndex = 3;
		comboDisplay.SelectedIndexChanged += comboDisplay_SelectedIndexChanged;
		// 
		// checkScaleAllDisplays
		// 
		checkScaleAllDisplays.AutoSize = true;
		checkScaleAllDisplays.Location = new Point(20, 133);
		checkScaleAllDisplays.Name = "checkScaleAllDisplays";
		checkScaleAllDisplays.Size = new Size(135, 21);
		checkScaleAllDisplays.TabIndex = 4;
		checkScaleAllDisplays.Text = "缩放应用到所有屏幕";
		checkScaleAllDisplays.UseVisualStyleBackColor = true;
		// 
		// Form1
		// 
		AutoScaleDimensions = new SizeF(7F, 17F);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(439, 478);
		Controls.Add(comboLanguage);
		Controls.Add(labelLanguage);
		Controls.Add(labelStatus);
		Controls.Add(buttonDeleteProfile);
		Controls.Add(buttonApplyProfile);
		Controls.Add(listProfiles);
		Controls.Add(buttonSave);
		Controls.Add(textProfileName);
		Controls.Add(buttonRestartExplorer);
		Controls.Add(buttonApply);
		Controls.Add(comboScale);
		Controls.Add(comboResolution);
		Controls.Add(checkScaleAllDisplays);
		Controls.Add(comboDisplay);
		Controls.Add(labelDisplay);
		Controls.Add(labelCurrentScale);
		Controls.Add(labelCurrentResolution);
		Icon = (Icon)resources.GetObject("$this.Icon");
		Name = "Form1";
		StartPosition = FormStartPosition.CenterScreen;
		Text = "ResScale - v2026051301";
		Load += Form1_Load;
		ResumeLayout(false);
		PerformLayout();
	}

	#endregion

	private Label labelCurrentResolution;
	private Label labelCurrentScale;
	private ComboBox comboResolution;
	private ComboBox comboScale;
	private Button buttonApply;
	private Button buttonRestartExplorer;
	private TextBox textProfileName;
	private Button buttonSave;
	private ListBox listProfiles;
	private Button buttonApplyProfile;
	private Button buttonDeleteProfile;
	private Label labelStatus;
	private Label labelLanguage;
	private ComboBox comboLanguage;
	private Label labelDisplay;
	private ComboBox comboDisplay;
	private CheckBox checkScaleAllDisplays;
	private ToolTip toolTipRestart;
}
