/*
 * Puts a caller-supplied title and text into a window with a multi-line editor, from either an
 * array of lines or a single string.
 */
using System;
using System.Windows.Forms;

namespace Mice
{
	internal partial class TextViewerForm : DevExpress.XtraEditors.XtraForm
	{
		public TextViewerForm()
		{
			InitializeComponent();
		}

		public void SetText(String title,String[] text)
        {
			this.Text = title;
			memoEdit1.Lines = text;
		}

		public void SetText(String title, String text)
		{
			this.Text = title;
			memoEdit1.Text = text;
		}
	}
}
