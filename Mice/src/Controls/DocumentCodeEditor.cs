/*
 * Hosts a set of script editors as tabbed documents: one main script, created once by Setup and
 * never closable, plus any number of extra scripts added through AddNewDocument. Every editor sits
 * in its own dock panel, and the extra ones are tracked in two parallel lists, AdditionalEditors
 * and Panels, which AddNewDocument, the close handler and CloseAll keep in step. SetDocuments and
 * GetDocuments move the whole set in and out as a title-to-text dictionary, so titles act as keys.
 * Each editor's Modified event is re-raised as this control's Modified event, and the two tab
 * header buttons create or import extra scripts.
 */
namespace Mice.Controls
{
    using System;
    using System.IO.Ports;
    using System.Windows.Forms;

    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Grid;

    using ScintillaNET;
	using System.Collections.Generic;

	using Utility;
	using UI = Mice.Utility.UI;
	using System.IO;
	using DevExpress.XtraBars.Docking;
	using DevExpress.XtraBars;
	using DevExpress.XtraBars.Docking2010;
	using DevExpress.XtraBars.Docking2010.Views.Tabbed;
	using DevExpress.XtraBars.Docking2010.Views;
	using DevExpress.XtraTab;
	using DevExpress.XtraTab.Buttons;
	using System.Collections.Generic;
	using Utility.Plugin;

    internal partial class DocumentCodeEditor : XtraUserControl
    {
		/// <summary>
		/// The main editor
		/// </summary>
		public CodeEditorControl MainEditor;
		/// <summary>
		/// Extra (non-main) script editors in the order they were added; GetDocuments reads their
		/// titles and text from here, and the duplicate-name checks scan it.
		/// </summary>
		public List<CodeEditorControl> AdditionalEditors = new List<CodeEditorControl>();
		/// <summary>
		/// Dock panels of the extra editors only; CloseAll closes exactly these, so the main
		/// editor's panel, never added here, survives a reload.
		/// </summary>
		public List<DockPanel> Panels = new List<DockPanel>();

		/// <summary>
		/// Backing field; Setup and SetDocuments write it directly, so the setter's renaming pass
		/// does not run there.
		/// </summary>
		PluginDefinition.PluginType language;
		public PluginDefinition.PluginType Language
		{
			get { return language; }
			set 
			{
				// Only a real change renames and re-lexes the editors; assigning the current
				// language does nothing.
				if (value != language)
				{
					language = value;
					// These defaults stay in effect for any language value other than the two
					// handled cases.
					var extension = "";
					var syntax = Lexer.Python;
					switch (language)
					{
						case PluginDefinition.PluginType.Python:
							extension = ".py";
							syntax = Lexer.Python;
							break;
						case PluginDefinition.PluginType.Matlab:
							extension = ".m";
							syntax = ScintillaNET.Lexer.Matlab;
							break;
					}

					// Path.ChangeExtension swaps only the last extension, so "main.py" becomes
					// "main.m" and "util.py" becomes "util.m"; the extra scripts are renamed the
					// same way, which changes the keys GetDocuments returns.
					MainEditor.Title = Path.ChangeExtension(MainEditor.Title, extension);
					MainEditor.Lexer = syntax;

					foreach (var subEditor in AdditionalEditors)
					{
						subEditor.Title = Path.ChangeExtension(subEditor.Title, extension);
						subEditor.Lexer = syntax;
					}
				}
			}
		}

		/// <summary>
		/// Raised when any hosted editor reports a change, and also after an extra document is
		/// added.
		/// </summary>
		public event EventHandler Modified;

        /// <summary>
        /// Without an argument the editor starts as Python.
        /// </summary>
        public DocumentCodeEditor()
        {
            InitializeComponent();

			Setup(PluginDefinition.PluginType.Python);
        }

		public DocumentCodeEditor(PluginDefinition.PluginType language)
		{
			InitializeComponent();

			Setup(language);
		}

		/// <summary>
		/// Builds the main editor: a floating dock panel holding a fill-docked editor, then moved
		/// into a document tab. This panel gets the cancelling close handler and is not put in
		/// Panels, so CloseAll never closes it.
		/// </summary>
		void Setup(PluginDefinition.PluginType codeLanguage)
		{
			language = codeLanguage;

			var panel = this.dockManager.AddPanel(DockingStyle.Float);
			panel.AllowCustomHeaderButtonsGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;

			var editor = new CodeEditorControl();
			editor.ParentDockPanel = panel;

			switch (codeLanguage)
			{
				case PluginDefinition.PluginType.Python:
					editor.Lexer = ScintillaNET.Lexer.Python;
					editor.Title = "main.py";
					break;
				case PluginDefinition.PluginType.Matlab:
					editor.Lexer = ScintillaNET.Lexer.Matlab;
					editor.Title = "main.m";
					break;

			}

			editor.Dock = DockStyle.Fill;
			// Wired so edits in the main script surface through this control's Modified event.
			editor.Modified += CodeEditor_Modified;

			panel.Controls.Add(editor);

			panel.Dock = DockingStyle.Float;

			this.MainEditor = editor;

			dockManager.DockController.DockAsTabbedDocument(panel);

			// The handler cancels every close of the main script's tab, so that tab stays open.
			panel.ClosingPanel += MainPanel_ClosingPanel;
		}

		/// <summary>
		/// Replaces only the main script's text; extra scripts are left as they are.
		/// </summary>
		public void SetCodeEditorText(string text)
		{
			this.MainEditor.Text = text;
		}

		/// <summary>
		/// Re-raised with this control as sender, so listeners see the container rather than the
		/// individual editor.
		/// </summary>
		private void CodeEditor_Modified(object sender, EventArgs e)
		{
			this.Modified?.Invoke(this, e);
		}

		private void MainPanel_ClosingPanel(object sender, DockPanelCancelEventArgs e)
		{
			e.Cancel = true;
			UI.Dialog.Message("Error", "The plugin needs a main script, this file can't be closed.");
		}

		/// <summary>
		/// Creates an extra editor the same way Setup creates the main one, then records it in both
		/// AdditionalEditors and Panels. Titles are not checked for uniqueness here. Modified is
		/// raised at the end because the set of documents changed even though no text was edited.
		/// </summary>
		public void AddNewDocument(string Title, string Text, Lexer lexer)
		{
			var newPanel = this.dockManager.AddPanel(DockingStyle.Float);

			var editor = new CodeEditorControl();

			editor.ParentDockPanel = newPanel;

			editor.Lexer = lexer;
			editor.Title = Title;

			editor.Dock = DockStyle.Fill;

			// Text is assigned before the Modified handler is attached, so any change event from
			// loading the initial content happens before this control listens.
			editor.Text = Text;
			editor.Modified += CodeEditor_Modified;

			newPanel.Controls.Add(editor);
			newPanel.Dock = DockingStyle.Float;

			dockManager.DockController.DockAsTabbedDocument(newPanel);
			this.AdditionalEditors.Add(editor);
			this.Panels.Add(newPanel);
			newPanel.ClosingPanel += NewPanel_ClosingPanel;

			Modified?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Resets the changed state of the main editor and of every extra editor.
		/// </summary>
		internal void SetUnchanged()
		{
			MainEditor.SetUnchanged();

			foreach (var editor in AdditionalEditors)
			{
				editor.SetUnchanged();
			}
		}

		/// <summary>
		/// Runs when the user closes an extra script's tab. On confirmation the editor is found by
		/// its ParentDockPanel and dropped from both lists, so GetDocuments no longer returns it;
		/// declining cancels the close.
		/// </summary>
		private void NewPanel_ClosingPanel(object sender, DockPanelCancelEventArgs e)
		{
			if (UI.Dialog.Ask("Remove File?", "Are you sre you want to remove this file? It will be permanently removed from the plugin."))
			{
				var panel = sender as DockPanel;
				CodeEditorControl editorControl = null;
				foreach (var editor in AdditionalEditors)
				{
					if (editor.ParentDockPanel == panel)
					{
						editorControl = editor;
						break;
					}
				}

				if (editorControl != null)
					AdditionalEditors.Remove(editorControl);

				Panels.Remove(panel);
			}
			else
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Replaces the whole document set from a title-to-text map. The main script is found by
		/// the key "main.py" or "main.m", checked in that order, so a map holding both loads as
		/// Python, with "main.m" added as an extra script. Every other entry becomes an extra
		/// editor with the chosen lexer. Without either key nothing changes and an error dialog is
		/// shown.
		/// </summary>
		internal void SetDocuments(Dictionary<string, string> scripts)
		{
			if (scripts.ContainsKey("main.py"))
			{
				// Drops the previous extra scripts first, so they are not mixed with the new ones.
				CloseAll();

				foreach (var script in scripts)
				{
					if (script.Key != "main.py")
					{
						AddNewDocument(script.Key, script.Value, ScintillaNET.Lexer.Python);
					}
				}
				// The main editor is reused, with its text, title and lexer replaced.
				this.MainEditor.Text = scripts["main.py"];
				this.MainEditor.Title = "main.py";
				this.MainEditor.Lexer = ScintillaNET.Lexer.Python;
				// Sets the backing field directly, so the Language setter's renaming of the extra
				// scripts does not run.
				language = PluginDefinition.PluginType.Python;
			}
			else if (scripts.ContainsKey("main.m"))
			{
				CloseAll();

				foreach (var script in scripts)
				{
					if (script.Key != "main.m")
					{
						AddNewDocument(script.Key, script.Value, ScintillaNET.Lexer.Matlab);
					}
				}
				this.MainEditor.Text = scripts["main.m"];
				this.MainEditor.Title = "main.m";
				this.MainEditor.Lexer = ScintillaNET.Lexer.Matlab;
				language = PluginDefinition.PluginType.Matlab;
			}
			else
			{
				UI.Dialog.Message("Error", "Could not set documents, main script is missing");
			}
		}

		/// <summary>
		/// Closes every extra panel and empties both lists. The close handler is detached
		/// beforehand, so no confirmation dialog appears and Panels is not changed while it is
		/// being enumerated.
		/// </summary>
		private void CloseAll()
		{
			foreach (var panel in Panels)
			{
				panel.ClosingPanel -= NewPanel_ClosingPanel;
				panel.Close();
			}

			Panels.Clear();
			AdditionalEditors.Clear();
		}

		/// <summary>
		/// Builds a title-to-text map with the main script first; Dictionary.Add throws
		/// ArgumentException when two editors share a title, which is why the header-button
		/// handlers reject names already in use.
		/// </summary>
		public Dictionary<string, string> GetDocuments()
		{
			var dict = new Dictionary<string, string>();

			dict.Add(this.MainEditor.Title, this.MainEditor.Text);

			foreach (var panel in AdditionalEditors)
			{
				dict.Add(panel.Title, panel.Text);
			}

			return dict;
		}

		/// <summary>
		/// Extension proposed for new scripts, following the current language; any other value
		/// falls back to ".py".
		/// </summary>
		string FileEnding
		{
			get
			{
				switch(language)
				{
					case PluginDefinition.PluginType.Python:
						return ".py";
					case PluginDefinition.PluginType.Matlab:
						return ".m";
					default:
						return ".py";
				}
			}
		}

		/// <summary>
		/// Handles the two custom tab header buttons, telling them apart by their caption text.
		/// </summary>
		private void tabbedView_CustomHeaderButtonClick(object sender, CustomHeaderButtonEventArgs e)
		{
			if (e.Button.Caption.Contains("Add New Script"))
			{
				// Proposed default name, e.g. "new.m" when the language is Matlab.
				var name = "new" + FileEnding;

				if (UI.Dialog.AskForString("New File", name, out var inputName))
				{
					// The main script's name counts as taken too, since GetDocuments needs
					// every title to be unique.
					bool fileExist = MainEditor.Title == inputName;
					// A name equal to the main title or to any trimmed extra title stops the
					// addition with an error dialog.
					foreach (var item in AdditionalEditors)
					{
						if (item.Title.Trim() == inputName)
						{
							fileExist = true;
							break;
						}
					}

					if (fileExist)
					{
						UI.Dialog.Message("Error", "A file named \"" + inputName + "\" already exist in this plugin, please choose another name.");
						return;
					}

					this.AddNewDocument(inputName, "", ScintillaNET.Lexer.Python);
				}
			}
			else if (e.Button.Caption.Contains("Open Existing File(s)"))
			{
				// Create an open file dialog
				var fileDialog = new DevExpress.XtraEditors.XtraOpenFileDialog();
				// The filter follows the current language; FilterIndex 1 selects its first entry,
				// that language's scripts, with all files as the second choice.
				switch (this.language)
				{
					case PluginDefinition.PluginType.Python:
						fileDialog.Filter = "Python Script (.py)|*.py|All Files (*.*)|*.*";
						break;
					case PluginDefinition.PluginType.Matlab:
						fileDialog.Filter = "MATLAB Script (.m)|*.m|All Files (*.*)|*.*";
						break;
					default:
						break;
				}

                fileDialog.FilterIndex = 1;
                fileDialog.Multiselect = true;

                // Process open file dialog box results
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Each selected file is checked on its own: a name clash skips only that file,
                    // after an error dialog, and the remaining files are still added.
                    for (int i = 0; i < fileDialog.FileNames.Length; i++)
                    {
                        bool fileExist = false;

                        var fileInfo = new System.IO.FileInfo(fileDialog.FileNames[i]);
                        fileExist = MainEditor.Title == fileInfo.Name.Trim();

                        foreach (var item in AdditionalEditors)
                        {
                            if (item.Title.Trim() == fileInfo.Name.Trim())
                            {
                                fileExist = true;
                                break;
                            }
                        }

                        if (fileExist)
                        {
                            UI.Dialog.Message("Error", "A file named \"" + fileInfo.Name.Trim() + "\" already exist in this plugin and will not be added.");
                            continue;
                        }

                        // The file name without its folder becomes the script title, and the
                        // file's whole content becomes the editor text.
                        this.AddNewDocument(fileInfo.Name.Trim(), System.IO.File.ReadAllText(fileInfo.FullName), ScintillaNET.Lexer.Python);
                    }
                }
            }
		}
	}
}
