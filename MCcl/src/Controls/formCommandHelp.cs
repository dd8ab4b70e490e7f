using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace prirenix.Utilities.Controls
{
	/// <summary>
	/// A dialog that shows a program's command line help, with a button that closes it.
	/// </summary>
	public class formCommandHelp : Form
	{
		private readonly TextBox _textHelp;

		public formCommandHelp()
		{
			this._textHelp = new TextBox
			{
				Dock = DockStyle.Fill,
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Vertical,
				Font = new Font(FontFamily.GenericMonospace, 9f)
			};
			var buttonClose = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };

			this.Text = "Command Line Help";
			this.ClientSize = new Size(640, 420);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Controls.Add(this._textHelp);
			this.Controls.Add(buttonClose);
			this.AcceptButton = buttonClose;
			this.CancelButton = buttonClose;
			this.ActiveControl = buttonClose;
		}

		/// <summary>
		/// Gets or sets the help text shown.
		/// </summary>
		public StringBuilder HelpContents
		{
			get { return new StringBuilder(this._textHelp.Text); }
			set { this._textHelp.Text = value == null ? string.Empty : value.ToString(); }
		}
	}
}
