namespace ImportFromGalraNex;

partial class ImportForm
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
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
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        labelArchive = new Label();
        textBoxArchive = new TextBox();
        buttonBrowseArchive = new Button();
        labelDataFolder = new Label();
        textBoxDataFolder = new TextBox();
        buttonBrowseDataFolder = new Button();
        buttonImport = new Button();
        buttonCancel = new Button();
        progressBar = new ProgressBar();
        listBoxMessages = new ListBox();
        openFileDialog = new OpenFileDialog();
        folderBrowserDialog = new FolderBrowserDialog();
        SuspendLayout();
        // 
        // labelArchive
        // 
        labelArchive.AutoSize = true;
        labelArchive.Location = new Point(12, 15);
        labelArchive.Name = "labelArchive";
        labelArchive.Text = "Export archive:";
        // 
        // textBoxArchive
        // 
        textBoxArchive.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        textBoxArchive.Location = new Point(120, 12);
        textBoxArchive.Name = "textBoxArchive";
        textBoxArchive.Size = new Size(420, 20);
        textBoxArchive.TabIndex = 0;
        // 
        // buttonBrowseArchive
        // 
        buttonBrowseArchive.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        buttonBrowseArchive.Location = new Point(546, 11);
        buttonBrowseArchive.Name = "buttonBrowseArchive";
        buttonBrowseArchive.Size = new Size(42, 23);
        buttonBrowseArchive.TabIndex = 1;
        buttonBrowseArchive.Text = "...";
        buttonBrowseArchive.Click += buttonBrowseArchive_Click;
        // 
        // labelDataFolder
        // 
        labelDataFolder.AutoSize = true;
        labelDataFolder.Location = new Point(12, 44);
        labelDataFolder.Name = "labelDataFolder";
        labelDataFolder.Text = "Data folder:";
        // 
        // textBoxDataFolder
        // 
        textBoxDataFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        textBoxDataFolder.Location = new Point(120, 41);
        textBoxDataFolder.Name = "textBoxDataFolder";
        textBoxDataFolder.Size = new Size(420, 20);
        textBoxDataFolder.TabIndex = 2;
        // 
        // buttonBrowseDataFolder
        // 
        buttonBrowseDataFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        buttonBrowseDataFolder.Location = new Point(546, 40);
        buttonBrowseDataFolder.Name = "buttonBrowseDataFolder";
        buttonBrowseDataFolder.Size = new Size(42, 23);
        buttonBrowseDataFolder.TabIndex = 3;
        buttonBrowseDataFolder.Text = "...";
        buttonBrowseDataFolder.Click += buttonBrowseDataFolder_Click;
        // 
        // buttonImport
        // 
        buttonImport.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        buttonImport.Location = new Point(432, 70);
        buttonImport.Name = "buttonImport";
        buttonImport.Size = new Size(75, 23);
        buttonImport.TabIndex = 4;
        buttonImport.Text = "Import";
        buttonImport.Click += buttonImport_Click;
        // 
        // buttonCancel
        // 
        buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        buttonCancel.Enabled = false;
        buttonCancel.Location = new Point(513, 70);
        buttonCancel.Name = "buttonCancel";
        buttonCancel.Size = new Size(75, 23);
        buttonCancel.TabIndex = 5;
        buttonCancel.Text = "Cancel";
        buttonCancel.Click += buttonCancel_Click;
        // 
        // progressBar
        // 
        progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        progressBar.Location = new Point(12, 99);
        progressBar.Name = "progressBar";
        progressBar.Size = new Size(576, 23);
        // 
        // listBoxMessages
        // 
        listBoxMessages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        listBoxMessages.Location = new Point(12, 128);
        listBoxMessages.Name = "listBoxMessages";
        listBoxMessages.Size = new Size(576, 260);
        listBoxMessages.TabIndex = 6;
        // 
        // openFileDialog
        // 
        openFileDialog.Filter = "Export archives (*.zip)|*.zip";
        // 
        // ImportForm
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(600, 400);
        Controls.Add(labelArchive);
        Controls.Add(textBoxArchive);
        Controls.Add(buttonBrowseArchive);
        Controls.Add(labelDataFolder);
        Controls.Add(textBoxDataFolder);
        Controls.Add(buttonBrowseDataFolder);
        Controls.Add(buttonImport);
        Controls.Add(buttonCancel);
        Controls.Add(progressBar);
        Controls.Add(listBoxMessages);
        Name = "ImportForm";
        Text = "Import from GalraNex";
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private Label labelArchive;
    private TextBox textBoxArchive;
    private Button buttonBrowseArchive;
    private Label labelDataFolder;
    private TextBox textBoxDataFolder;
    private Button buttonBrowseDataFolder;
    private Button buttonImport;
    private Button buttonCancel;
    private ProgressBar progressBar;
    private ListBox listBoxMessages;
    private OpenFileDialog openFileDialog;
    private FolderBrowserDialog folderBrowserDialog;
}
