/*
 * Shows a modal prompt, similar to a message box, with a message, an optional icon, one full-width
 * button per option and, optionally, a second tab holding an extra image. The static Show
 * overloads build a form, share a ResultHolder with it, run ShowDialog and return the index of the
 * clicked option. The MessageBoxButtons/MessageBoxIcon overload maps that index back to a
 * DialogResult. OnLoad sizes the form from the primary screen, fits the font and lays out the
 * buttons, and the nested DialogPromptButton paints itself and plays a short press animation
 * before raising Click.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

namespace JALVIRIO.Utilities {
	/// <summary>
	/// The form can only be built through the static Show methods, because its constructor is
	/// private and needs a ResultHolder supplied by the caller.
	/// </summary>
	public sealed class DialogPrompt : System.Windows.Forms.Form {
		/// <summary>
		/// The icon is scaled up to about this many inches wide when its native size is smaller;
		/// see computeIconArea.
		/// </summary>
		private const float ICON_SIZE_INCHES = 1;
		/// <summary>
		/// The form starts at these fractions of the primary screen's working area before it is
		/// clamped by the inch limits below.
		/// </summary>
		private const float IDEAL_HEIGHT_RATIO = 0.75f, IDEAL_WIDTH_RATIO = 0.75f;
		/// <summary>
		/// The upper size limits in inches are turned into pixels with the screen DPI in OnLoad, so
		/// 9 inches at 96 DPI gives 864 pixels.
		/// </summary>
		private const float MAX_HEIGHT_INCHES = 7, MAX_WIDTH_INCHES = 9;
		/// <summary>
		/// The lower size limits in inches are also converted with DPI, so 5 by 3 inches at 96 DPI
		/// gives 480 by 288 pixels, unless the working area is smaller still.
		/// </summary>
		private const float MIN_HEIGHT_INCHES = 3, MIN_WIDTH_INCHES = 5;
		/// <summary>
		/// Button images are loaded once per process and shared by every dialog; lookupSystemImages
		/// hands out the same instances each time.
		/// </summary>
		private static readonly System.Drawing.Image ABORT_ICON;
        private static readonly System.Drawing.Image CANCEL_ICON;
        private static readonly System.Drawing.Image IGNORE_ICON;
        private static readonly System.Drawing.Image NO_ICON;
        private static readonly System.Drawing.Image OK_ICON;
        private static readonly System.Drawing.Image RETRY_ICON;
        private static readonly System.Drawing.Image YES_ICON;
		/// <summary>
		/// This is half of m_controlSpacing. It is the padding inside each button, around its image
		/// and caption.
		/// </summary>
		private int m_buttonInset;
		/// <summary>
		/// The array is parallel to m_options, and buttonClicked reports a click as the index in
		/// this array.
		/// </summary>
		private System.Windows.Forms.Button[] m_buttons;
		private int m_controlSpacing;
		/// <summary>
		/// The client rectangle minus a 3% margin on each side. All layout happens inside it.
		/// </summary>
		private System.Drawing.Rectangle m_drawingArea;
		private System.Drawing.Icon m_icon;
		/// <summary>
		/// Filled in by computeIconArea in OnLoad. It is shrunk to the icon's native size if the
		/// content does not fit.
		/// </summary>
		private System.Drawing.Rectangle m_iconArea;
		private System.Drawing.Rectangle m_imageArea;
		/// <summary>
		/// The array always has one slot per option. Slots with no image supplied stay null, and
		/// those buttons show only text.
		/// </summary>
		private System.Drawing.Image[] m_images;
		private System.Drawing.Image m_dialogImage;
		private string m_message;
		private System.Drawing.Rectangle m_messageArea;
		private string[] m_options;
		/// <summary>
		/// This object is shared with the static Show method, which reads result after ShowDialog
		/// returns.
		/// </summary>
		private DialogPrompt.ResultHolder m_resultHolder;
		/// <summary>
		/// These are created only when a dialog image is given; they then cover the message area
		/// with a Message tab and an Image tab.
		/// </summary>
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private string m_title;

		/// <summary>
		/// The Retry and Ignore resources are converted from icons to bitmaps, while the others are
		/// used as they are. Yes reuses the OK resource.
		/// </summary>
		static DialogPrompt() {
			ABORT_ICON = JALVIRIO.Utilities.Properties.Resources.Abort1;
            RETRY_ICON = JALVIRIO.Utilities.Properties.Resources.Retry.ToBitmap();
            IGNORE_ICON = JALVIRIO.Utilities.Properties.Resources.Ignore.ToBitmap();
            OK_ICON = JALVIRIO.Utilities.Properties.Resources.OK1;
            CANCEL_ICON = JALVIRIO.Utilities.Properties.Resources.Cancel1;
            YES_ICON = JALVIRIO.Utilities.Properties.Resources.OK1;
            NO_ICON = JALVIRIO.Utilities.Properties.Resources.No1;
		}

		/// <summary>
		/// Validates every input before any state is stored, so a rejected call leaves no
		/// half-built form. The ArgumentExceptions thrown here are caught by Show and turned into
		/// Int32.MinValue.
		/// </summary>
		private DialogPrompt(DialogPrompt.ResultHolder resultHolder, string title, string message, System.Drawing.Icon icon, string[] options, System.Drawing.Image[] images, System.Drawing.Image dialogImage = null) {
			if (title == null) {
				throw new System.ArgumentNullException("title", "Title can not be null.");
			}
			if (title.Length == 0) {
				throw new System.ArgumentOutOfRangeException("title", "Title can not be an empty string.");
			}
			if (message == null) {
				throw new System.ArgumentNullException("message", "The dialog message can not be null.");
			}
			if (message.Length == 0) {
				throw new System.ArgumentOutOfRangeException("message", "The message can not be an empty string.");
			}
			if (options == null) {
				throw new System.ArgumentNullException("options", "Options must can not be null.");
			}
			// An empty options array is rejected as well, because a dialog with no buttons could
			// never set a result and so could never close.
			if (options.Length == 0) {
				throw new System.ArgumentNullException("options", "Must specify a list of options to choose from.");
			}
			// Each option must be a non-empty string, and the parameter name in the exception
			// carries the failing index, such as option[2].
			for (int index = 0;  index < options.Length;  index++) {
				if (options[index] == null) {
					throw new System.ArgumentNullException(string.Format(CultureInfo.CurrentCulture, "option[{0}]", index), "Option values must not be null.");
				}
				if (options[index].Length == 0) {
					throw new System.ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentCulture, "option[{0}]", index), "Option values must be specified.");
				}
			}
			m_message = message;
			m_options = options;
			m_title = title;
			m_resultHolder = resultHolder;
			// A null icon falls back to the icon looked up for Asterisk. This includes the null
			// that lookupSystemIcon returns for MessageBoxIcon.None.
			if (icon != null) {
				m_icon = icon;
			} else {
				m_icon = DialogPrompt.lookupSystemIcon(System.Windows.Forms.MessageBoxIcon.Asterisk);
			}
			// The images are copied up to the option count, so extra images are dropped and
			// missing ones stay null. For example, 3 options with 1 image give [img, null, null].
			m_images = new System.Drawing.Image[m_options.Length];
			if (images != null) {
				System.Array.Copy(images, 0, m_images, 0, System.Math.Min(m_images.Length, images.Length));
			}
			m_dialogImage = dialogImage;
			// The control box is removed, so the dialog has no close button in its title bar, and
			// OnClosing also blocks closing until an option is chosen.
			this.Text = m_title;
			this.ShowInTaskbar = false;
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
		}

		/// <summary>
		/// These public accessors expose the shared button images so callers can pass them in
		/// optionImages for custom option lists.
		/// </summary>
		public static System.Drawing.Image AbortIcon { get { return ABORT_ICON; } }
		public static System.Drawing.Image CancelIcon { get { return CANCEL_ICON; } }
		public static System.Drawing.Image IgnoreIcon { get { return IGNORE_ICON; } }
		public static System.Drawing.Image NoIcon { get { return NO_ICON; } }
		public static System.Drawing.Image OkIcon { get { return OK_ICON; } }
		public static System.Drawing.Image RetryIcon { get { return RETRY_ICON; } }
		public static System.Drawing.Image YesIcon { get { return YES_ICON; } }

		/// <summary>
		/// Returns the zero-based index of the clicked option. It returns Int32.MinValue if
		/// anything throws, including argument validation, after the exception message has been
		/// shown in a plain MessageBox.
		/// </summary>
		public static int Show(
			IWin32Window ownerWindow,
			string dialogTitle, 
			string messageText, 
			System.Drawing.Icon messageIcon,
			string[] optionText,
			System.Drawing.Image[] optionImages,
			System.Drawing.Image dialogImage = null) {

			try {
				DialogPrompt.ResultHolder resultHolder = new DialogPrompt.ResultHolder();
				using (DialogPrompt dialog = new DialogPrompt(resultHolder, dialogTitle, messageText, messageIcon, optionText, optionImages, dialogImage)) {
					// When the owner is a Control, the dialog copies its colours.
					// DialogPromptButton then derives its highlight and text colours from those.
					Control parentControl = ownerWindow as Control;
					if (parentControl != null) {
						dialog.BackColor = parentControl.BackColor;
						dialog.ForeColor = parentControl.ForeColor;
					}
					// A dialog with no owner gets its own taskbar entry, so it can still be found
					// behind other windows.
					if (ownerWindow == null) {
						dialog.TopLevel = true;
						dialog.ShowInTaskbar = true;
					}
					dialog.BringToFront();
					// ShowDialog is called without an owner argument. It returns once
					// buttonClicked hides the form, and by then resultHolder.result has been set.
					dialog.ShowDialog();
					return resultHolder.result;
				}
			}
			catch (Exception ex) {
				System.Windows.Forms.MessageBox.Show(ex.Message);
				return System.Int32.MinValue;
			}
		}

		/// <summary>
		/// Works like the string overload, but each option comes from ToString and no dialog image
		/// is supported. A null element throws inside the try, so the method returns
		/// Int32.MinValue.
		/// </summary>
		public static int Show(
			IWin32Window ownerWindow,
			string dialogTitle, 
			string messageText, 
			System.Drawing.Icon messageIcon,
			object[] optionText,
			System.Drawing.Image[] optionImages) {

			try {
				string[] options = new string[optionText.Length];
				for (int index = 0;  index < optionText.Length;  index++) {
					options[index] = optionText[index].ToString();
				}
				DialogPrompt.ResultHolder resultHolder = new DialogPrompt.ResultHolder();
				using (DialogPrompt dialog = new DialogPrompt(resultHolder, dialogTitle, messageText, messageIcon, options, optionImages, null)) {
					Control parentControl = ownerWindow as Control;
					if (parentControl != null) {
						dialog.BackColor = parentControl.BackColor;
						dialog.ForeColor = parentControl.ForeColor;
					}
					if (ownerWindow == null) {
						dialog.TopLevel = true;
						dialog.ShowInTaskbar = true;
					}
					dialog.BringToFront();
					dialog.ShowDialog();
					return resultHolder.result;
				}
			}
			catch (Exception ex) {
				System.Windows.Forms.MessageBox.Show(ex.Message);
				return System.Int32.MinValue;
			}
		}

		/// <summary>
		/// The title is a single space because the constructor rejects an empty title.
		/// </summary>
		public static System.Windows.Forms.DialogResult Show(IWin32Window ownerWindow, string text) {
			return Show(ownerWindow, " ", text);
		}

		public static System.Windows.Forms.DialogResult Show(IWin32Window ownerWindow, string dialogTitle, string messageText) {
			return Show(ownerWindow, dialogTitle, messageText, System.Windows.Forms.MessageBoxButtons.OK);
		}

		/// <summary>
		/// MessageBoxIcon.None makes lookupSystemIcon return null, and the constructor then swaps
		/// in the Asterisk icon.
		/// </summary>
		public static System.Windows.Forms.DialogResult Show(IWin32Window ownerWindow, string dialogTitle, string messageText, System.Windows.Forms.MessageBoxButtons buttons) {
            return Show(ownerWindow, dialogTitle, messageText, buttons, System.Windows.Forms.MessageBoxIcon.None, null);
		}

		/// <summary>
		/// Builds parallel arrays of captions, images and results from the same MessageBoxButtons
		/// value, so a clicked index maps straight to its DialogResult. For example, with
		/// YesNoCancel, clicking the second button gives r = 1 and the method returns No.
		/// </summary>
		public static System.Windows.Forms.DialogResult Show(IWin32Window ownerWindow, string dialogTitle, string messageText, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, System.Drawing.Image dialogImage = null) {
			int r = Show(ownerWindow, dialogTitle, messageText, DialogPrompt.lookupSystemIcon(icon), DialogPrompt.lookupSystemOptions(buttons), DialogPrompt.lookupSystemImages(buttons), dialogImage);
			System.Windows.Forms.DialogResult[] results = DialogPrompt.lookupSystemOptionResult(buttons);
			// A failed Show returns Int32.MinValue, which falls outside the bounds and is reported
			// as DialogResult.None.
			if (results.GetLowerBound(0) <= r && r <= results.GetUpperBound(0)) {
				return results[r];
			} else {
				return System.Windows.Forms.DialogResult.None;
			}
		}

		/// <summary>
		/// The close is cancelled while result is still -1, which means no option has been clicked.
		/// This blocks closing by keyboard or system commands before a choice is made.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			if (m_resultHolder.result == -1) {
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Lays out the whole form once, just before it first shows. In order, it sizes and centres
		/// the form on the primary screen, places the icon and message, fits the font, stacks the
		/// buttons under the message and adds the tab control if there is a dialog image.
		/// </summary>
		protected override void OnLoad(System.EventArgs e) {
			Rectangle workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
			// Worked example: a working area of 1920x1040 at 96 DPI gives a target of 1440x780.
			// The width is clamped to the 864 maximum and the height to the 672 maximum.
			float targetWidth = workingArea.Width * IDEAL_WIDTH_RATIO, targetHeight = workingArea.Height * IDEAL_HEIGHT_RATIO;
			using (Graphics graphics = this.CreateGraphics()) {
				// The ideal size is bounded below by the inch minimum, above by the inch maximum,
				// and finally by the working area itself.
				targetWidth = System.Math.Min(workingArea.Width, System.Math.Min(MAX_WIDTH_INCHES * graphics.DpiX, System.Math.Max(MIN_WIDTH_INCHES * graphics.DpiX, targetWidth)));
				targetHeight = System.Math.Min(workingArea.Height, System.Math.Min(MAX_HEIGHT_INCHES * graphics.DpiY, System.Math.Max(MIN_HEIGHT_INCHES * graphics.DpiY, targetHeight)));
				// Inflating by half the negative difference shrinks the working area evenly on all
				// sides, which centres the form. In the example, it shrinks by 528 horizontally
				// and 184 vertically, giving an 864x672 rectangle.
				workingArea.Inflate((int)(0.5f * (targetWidth - workingArea.Width)), (int)(0.5f * (targetHeight - workingArea.Height)));
				this.Bounds = workingArea;
				// The margin, spacing and inset are taken from the client rectangle after Bounds
				// is set, so they scale with the final form size.
				this.m_drawingArea = Rectangle.Inflate(this.ClientRectangle, (int)-(0.03f * this.ClientRectangle.Width), (int)-(0.03f * this.ClientRectangle.Height));
				this.m_controlSpacing = (int)(0.015f * this.ClientRectangle.Width);
				this.m_buttonInset = this.m_controlSpacing / 2;
				// With an icon, the message starts one control spacing to the right of the icon
				// column. Without one, the message gets the whole drawing area.
				if (m_icon != null) {
					m_iconArea = this.computeIconArea(graphics);
                    m_imageArea = new Rectangle(m_iconArea.X, m_iconArea.Y + m_iconArea.Height + 10, m_iconArea.Width, m_iconArea.Height);
                    Point messageLocation = new Point(m_iconArea.Right + m_controlSpacing, m_drawingArea.Top);
					Size messageSize = new Size(m_drawingArea.Right - messageLocation.X, m_drawingArea.Height);
					m_messageArea = new Rectangle(messageLocation, messageSize);
				} else {
					m_messageArea = new Rectangle(m_drawingArea.Location, m_drawingArea.Size);
				}
				System.Drawing.Font font = this.Font;
				// The required height is the message height plus every button, computed with the
				// font being tried.
				int requiredHeight = this.computeRequiredHeight(graphics, font);
				// If the content is too tall and the icon was scaled up, the icon drops back to
				// its native size and the message area is widened to match.
				if (requiredHeight > m_drawingArea.Height && m_icon != null && m_iconArea.Width > m_icon.Width) {
					m_iconArea.Size = m_icon.Size;
                    Point messageLocation = new Point(m_iconArea.Right + m_controlSpacing, m_drawingArea.Top);
					Size messageSize = new Size(m_drawingArea.Right - messageLocation.X, m_drawingArea.Height);
					m_messageArea = new Rectangle(messageLocation, messageSize);
				}
				// The font grows by 1 point while there is more than 20 pixels of spare height, up
				// to four times the form's starting font size.
				while (requiredHeight < m_drawingArea.Height - 20 && font.SizeInPoints < 4 * this.Font.SizeInPoints) {
					font = new System.Drawing.Font(font.FontFamily, font.SizeInPoints + 1, font.Style, font.Unit);
					requiredHeight = this.computeRequiredHeight(graphics, font);
				}
				// If the font grew, it then shrinks in 0.1-point steps until the content fits the
				// drawing area again.
				if (font.SizeInPoints > this.Font.SizeInPoints) {
					while (requiredHeight > m_drawingArea.Height) {
						font = new System.Drawing.Font(font.FontFamily, font.SizeInPoints - 0.1F, font.Style, font.Unit);
						requiredHeight = this.computeRequiredHeight(graphics, font);
					}
				}
				// The font is set one point below the fitted size, leaving some slack. The form
				// font is only replaced when it ended up larger than the start.
				if (font.SizeInPoints > this.Font.SizeInPoints) {
					font = new System.Drawing.Font(font.FontFamily, font.SizeInPoints - 1, font.Style, font.Unit);
					this.Font = font;
				}
				// Every button spans the full drawing width and shares a single height, which fits
				// the tallest caption.
				Size buttonSize = new Size(m_drawingArea.Width, this.computeButtonHeight(graphics, this.Font));
				// For example, 3 buttons 40 high with spacing 12 need 3*52 - 12 = 144 pixels.
				int requiredButtonHeight = m_options.Length * (buttonSize.Height + m_controlSpacing) - m_controlSpacing;
				// If the space below the message area can hold the stack, the stack is centred in
				// that space. Otherwise it is placed from the bottom of the drawing area.
				int buttonTop = (m_drawingArea.Height - m_messageArea.Height - m_controlSpacing) > requiredButtonHeight ? m_drawingArea.Top + m_messageArea.Height + (m_drawingArea.Height - m_messageArea.Height - requiredButtonHeight) / 2 : m_drawingArea.Bottom - requiredButtonHeight + m_controlSpacing;
				// The message area is trimmed to end 10 pixels above the first button, so the text
				// and the tab control never overlap the buttons.
				m_messageArea.Size = new Size(m_messageArea.Width, buttonTop - m_messageArea.Top - 10);
				m_buttons = new Button[m_options.Length];
				for (int index = 0;  index < m_options.Length;  index++) {
					// Each button gets its image slot, caption and the current form font. The
					// buttons are stacked downward, one button height plus spacing apart.
					Button button = new DialogPromptButton(m_images[index], m_options[index], this.Font, m_buttonInset);
					button.Location = new Point(m_drawingArea.Left, buttonTop);
					button.Size = buttonSize;
					// Setting the Size before adding the button to the form triggers
					// DialogPromptButton.OnResize, which computes its image and caption areas.
					button.Parent = this;
					button.Click += this.buttonClicked;
					m_buttons[index] = button;
					buttonTop += (buttonSize.Height + m_controlSpacing);
				}

                // With a dialog image, a tab control covers the message area. Its first tab
                // repaints the message and its second shows the image.
                if (m_dialogImage != null)
                {
                    this.tabControl1 = new System.Windows.Forms.TabControl();
                    this.tabControl1.SuspendLayout();
                    this.tabPage1 = new System.Windows.Forms.TabPage();
                    this.tabPage2 = new System.Windows.Forms.TabPage();
                    this.tabControl1.Controls.Add(this.tabPage1);
                    this.tabControl1.Controls.Add(this.tabPage2);
                    this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
                    this.tabControl1.Location = new System.Drawing.Point(m_messageArea.X, m_messageArea.Y);
                    this.tabControl1.Name = "tabControl1";
                    this.tabControl1.SelectedIndex = 0;
                    this.tabControl1.Size = new System.Drawing.Size(m_messageArea.Width,m_messageArea.Height);
                    this.tabControl1.TabIndex = 0;
                    this.tabControl1.BackColor = this.BackColor;
                    // 
                    // tabPage1
                    // 
                    this.tabPage1.Location = new System.Drawing.Point(4, 42);
                    this.tabPage1.Name = "tabPage1";
                    this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
                    this.tabPage1.Size = new System.Drawing.Size(439, 204);
                    this.tabPage1.TabIndex = 0;
                    this.tabPage1.Text = "Message";
                    this.tabPage1.UseVisualStyleBackColor = true;
                    this.tabPage1.BackColor = this.BackColor;
                    // The message tab draws the text itself in tabPage1_Paint, using the form's
                    // fitted font.
                    this.tabPage1.Paint += tabPage1_Paint;
                    // 
                    // tabPage2
                    // 
                    this.tabPage2.Location = new System.Drawing.Point(4, 42);
                    this.tabPage2.Name = "tabPage2";
                    this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
                    this.tabPage2.Size = new System.Drawing.Size(439, 204);
                    this.tabPage2.TabIndex = 1;
                    this.tabPage2.Text = "Image";
                    this.tabPage2.UseVisualStyleBackColor = true;
                    this.tabPage2.BackColor = this.BackColor;
                    this.tabPage2.Paint += tabPage2_Paint;
                    this.Controls.Add(this.tabControl1);
                    this.tabControl1.ResumeLayout(false);
                }
			}
		}

        /// <summary>
        /// Draws the dialog image centred in the Image tab. If the image is larger than the tab's
        /// client area in either dimension, it is first stretched into a bitmap exactly the client
        /// size, so its aspect ratio is not kept.
        /// </summary>
        private void tabPage2_Paint(object sender, PaintEventArgs e)
        {
            if (m_dialogImage != null)
            {
                if (this.m_dialogImage.Width > tabPage2.ClientRectangle.Width || this.m_dialogImage.Height > tabPage2.ClientRectangle.Height) {

                    // The temporary bitmap and its Graphics are disposed within this paint call.
                    Bitmap b = new Bitmap(tabPage2.ClientRectangle.Width, tabPage2.ClientRectangle.Height);
                    Graphics g = Graphics.FromImage(b);
                    g.DrawImage(m_dialogImage, 0, 0, b.Width, b.Height);
                    g.Dispose();

                    e.Graphics.DrawImage(b, new Rectangle(tabPage2.ClientRectangle.X + tabPage2.Width / 2 - b.Width/2,tabPage2.ClientRectangle.Y + tabPage2.Height / 2 - b.Height/2,b.Width,b.Height));
                    b.Dispose();
                }
                else
                {
                    // An image that fits is drawn at its native size, with its centre on the tab's
                    // centre.
                    e.Graphics.DrawImage(m_dialogImage, new Rectangle(tabPage2.ClientRectangle.X + tabPage2.Width / 2 - m_dialogImage.Width / 2, tabPage2.ClientRectangle.Y + tabPage2.Height / 2 - m_dialogImage.Height / 2, m_dialogImage.Width, m_dialogImage.Height));
                }
            }
        }

        /// <summary>
        /// Wraps the message inside the tab's client rectangle, using the form's fore colour.
        /// </summary>
        private void tabPage1_Paint(object sender, PaintEventArgs e)
        {
            using (SolidBrush textBrush = new SolidBrush(this.ForeColor))
            {
                e.Graphics.DrawString(m_message, this.Font, textBrush, tabPage1.ClientRectangle);
            }
        }

        /// <summary>
        /// Draws the message and icon straight onto the form. When the tab control is present it
        /// sits on top of the message area.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			using (SolidBrush textBrush = new SolidBrush(this.ForeColor)) {
				e.Graphics.DrawString(m_message, this.Font, textBrush, m_messageArea);
			}
			if (m_icon != null) {
				e.Graphics.DrawIcon(m_icon, m_iconArea);
			}
		}

		/// <summary>
		/// Maps the MessageBoxIcon values to resource bitmaps converted to icon handles. Aliases
		/// share values, so Error and Stop hit Hand, Warning hits Exclamation, and Information hits
		/// Asterisk. None and any unmatched value give null.
		/// </summary>
		private static System.Drawing.Icon lookupSystemIcon(System.Windows.Forms.MessageBoxIcon type) {
			switch (type) {
			case System.Windows.Forms.MessageBoxIcon.Hand:
				return System.Drawing.Icon.FromHandle(JALVIRIO.Utilities.Properties.Resources.Error.GetHicon());
			case System.Windows.Forms.MessageBoxIcon.Exclamation:
				return System.Drawing.Icon.FromHandle(JALVIRIO.Utilities.Properties.Resources.Warning.GetHicon());
			case System.Windows.Forms.MessageBoxIcon.None:
				return null;
			case System.Windows.Forms.MessageBoxIcon.Question:
				return System.Drawing.Icon.FromHandle(JALVIRIO.Utilities.Properties.Resources.Help.GetHicon());
			}
			switch (type) {
			case System.Windows.Forms.MessageBoxIcon.Asterisk:
				return System.Drawing.Icon.FromHandle(JALVIRIO.Utilities.Properties.Resources.Information.GetHicon());
			}
			return null;
		}

		/// <summary>
		/// The images are in the same order as lookupSystemOptions and lookupSystemOptionResult, so
		/// that index i means the same option in all three.
		/// </summary>
		private static System.Drawing.Image[] lookupSystemImages(System.Windows.Forms.MessageBoxButtons buttons) {
			System.Drawing.Image[] result;
			switch (buttons) {
			case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
				result = new System.Drawing.Image[3];
				result[0] = DialogPrompt.ABORT_ICON;
				result[1] = DialogPrompt.RETRY_ICON;
				result[2] = DialogPrompt.IGNORE_ICON;
				return result;
			case System.Windows.Forms.MessageBoxButtons.OK:
				result = new System.Drawing.Image[1];
				result[0] = DialogPrompt.OK_ICON;
				return result;
			case System.Windows.Forms.MessageBoxButtons.OKCancel:
				result = new System.Drawing.Image[2];
				result[0] = DialogPrompt.OK_ICON;
				result[1] = DialogPrompt.CANCEL_ICON;
				return result;
			case System.Windows.Forms.MessageBoxButtons.RetryCancel:
				result = new System.Drawing.Image[2];
				result[0] = DialogPrompt.RETRY_ICON;
				result[1] = DialogPrompt.CANCEL_ICON;
				return result;
			case System.Windows.Forms.MessageBoxButtons.YesNo:
				result = new System.Drawing.Image[2];
				result[0] = DialogPrompt.YES_ICON;
				result[1] = DialogPrompt.NO_ICON;
				return result;
			case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
				result = new System.Drawing.Image[3];
				result[0] = DialogPrompt.YES_ICON;
				result[1] = DialogPrompt.NO_ICON;
				result[2] = DialogPrompt.CANCEL_ICON;
				return result;
			// Any other value gives null images, which leaves the constructor's array full of
			// nulls, so the buttons show text only.
			default:
				return null;
			}
		}

		/// <summary>
		/// Maps each button index back to the DialogResult that the single-button or multi-button
		/// MessageBox layout would return.
		/// </summary>
		private static System.Windows.Forms.DialogResult[] lookupSystemOptionResult(System.Windows.Forms.MessageBoxButtons buttons) {
			System.Windows.Forms.DialogResult[] result;
			switch (buttons) {
			case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
				result = new System.Windows.Forms.DialogResult[3];
				result[0] = System.Windows.Forms.DialogResult.Abort;
				result[1] = System.Windows.Forms.DialogResult.Retry;
				result[2] = System.Windows.Forms.DialogResult.Ignore;
				return result;
			case System.Windows.Forms.MessageBoxButtons.OK:
				result = new System.Windows.Forms.DialogResult[1];
				result[0] = System.Windows.Forms.DialogResult.OK;
				return result;
			case System.Windows.Forms.MessageBoxButtons.OKCancel:
				result = new System.Windows.Forms.DialogResult[2];
				result[0] = System.Windows.Forms.DialogResult.OK;
				result[1] = System.Windows.Forms.DialogResult.Cancel;
				return result;
			case System.Windows.Forms.MessageBoxButtons.RetryCancel:
				result = new System.Windows.Forms.DialogResult[2];
				result[0] = System.Windows.Forms.DialogResult.Retry;
				result[1] = System.Windows.Forms.DialogResult.Cancel;
				return result;
			case System.Windows.Forms.MessageBoxButtons.YesNo:
				result = new System.Windows.Forms.DialogResult[2];
				result[0] = System.Windows.Forms.DialogResult.Yes;
				result[1] = System.Windows.Forms.DialogResult.No;
				return result;
			case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
				result = new System.Windows.Forms.DialogResult[3];
				result[0] = System.Windows.Forms.DialogResult.Yes;
				result[1] = System.Windows.Forms.DialogResult.No;
				result[2] = System.Windows.Forms.DialogResult.Cancel;
				return result;
			// Any other value acts like a single OK button, matching the default in
			// lookupSystemOptions.
			default:
				result = new System.Windows.Forms.DialogResult[1];
				result[0] = System.Windows.Forms.DialogResult.OK;
				return result;
			}
		}

		/// <summary>
		/// These are the captions for the standard button sets, in the order used for both images
		/// and results.
		/// </summary>
		private static string[] lookupSystemOptions(System.Windows.Forms.MessageBoxButtons buttons) {
			string [] result;
			switch (buttons) {
			case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
				result = new string[3];
				result[0] = "Abort";
				result[1] = "Retry";
				result[2] = "Ignore";
				return result;
			case System.Windows.Forms.MessageBoxButtons.OK:
				result = new string[1];
				result[0] = "Ok";
				return result;
			case System.Windows.Forms.MessageBoxButtons.OKCancel:
				result = new string[2];
				result[0] = "Ok";
				result[1] = "Cancel";
				return result;
			case System.Windows.Forms.MessageBoxButtons.RetryCancel:
				result = new string[2];
				result[0] = "Retry";
				result[1] = "Cancel";
				return result;
			case System.Windows.Forms.MessageBoxButtons.YesNo:
				result = new string[2];
				result[0] = "Yes";
				result[1] = "No";
				return result;
			case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
				result = new string[3];
				result[0] = "Yes";
				result[1] = "No";
				result[2] = "Cancel";
				return result;
			default:
				result = new string[1];
				result[0] = "Ok";
				return result;
			}
		}

		/// <summary>
		/// Sets a fixed client size, the form icon from resources, a centre-screen start position
		/// and top-most display.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JALVIRIO.Utilities.DialogPrompt));
			this.SuspendLayout();
            // 
            // DialogPrompt
            // 
            this.ClientSize = new System.Drawing.Size(582, 486);            
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DialogPrompt";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
		}

        /// <summary>
        /// Stores the index of the button that raised Click, then hides the form. Setting the
        /// result first is what lets OnClosing allow the close.
        /// </summary>
        private void buttonClicked(object sender, System.EventArgs e) {
            for (int index = 0; index < this.m_buttons.Length; index++) {
                if (this.m_buttons[index] == sender) {
                    m_resultHolder.result = index;
                    this.Hide();
                }
            }
        }

		/// <summary>
		/// Finds the smallest height that fits every caption. A button with an image loses a square
		/// of the button's own height from its text width, so the height and width depend on each
		/// other, and the loop repeats until the height stops changing, up to 5 passes.
		/// </summary>
		private int computeButtonHeight(Graphics g, System.Drawing.Font font) {
			int buttonHeight = 10;
			// The caption width starts as the drawing width minus the inset on both sides, and the
			// height starts at 10 pixels.
			for (int previousHeight = 0, sizedToFit = m_drawingArea.Width - 2 * this.m_buttonInset, ctr = 0;  ctr < 5 && previousHeight != buttonHeight;  ctr++) {
				previousHeight = buttonHeight;
				for (int index = 0;  index < m_options.Length;  index++) {
					// For a button with an image, the width is sizedToFit minus a square image one
					// buttonHeight wide and one more inset, matching the layout in
					// DialogPromptButton.OnResize.
					int requiredWidth = m_images[index] == null ? sizedToFit : sizedToFit - buttonHeight - this.m_buttonInset;
					buttonHeight = System.Math.Max(buttonHeight, (int)g.MeasureString(this.m_options[index], font, requiredWidth).Height);
				}
			}
			// Padding of one inset is added above and below the tallest caption.
			return buttonHeight + 2 * this.m_buttonInset;
		}

		/// <summary>
		/// An icon whose larger side is under ICON_SIZE_INCHES is scaled to 1 inch wide with its
		/// aspect ratio kept. For example, a 32x32 icon at 96 DPI becomes 96x96. Larger icons keep
		/// their native size.
		/// </summary>
		private Rectangle computeIconArea(Graphics g) {
			if (m_icon.Width < m_icon.Height) {
				if (m_icon.Height < ICON_SIZE_INCHES * g.DpiY) {
					return new Rectangle(m_drawingArea.Location, new Size((int)(ICON_SIZE_INCHES * g.DpiX), (int)((ICON_SIZE_INCHES * g.DpiX / m_icon.Width) * m_icon.Height)));
				}
			} else if (m_icon.Width < ICON_SIZE_INCHES * g.DpiX) {
				return new Rectangle(m_drawingArea.Location, new Size((int)(ICON_SIZE_INCHES * g.DpiX), (int)((ICON_SIZE_INCHES * g.DpiX / m_icon.Width) * m_icon.Height)));
			}
			// This is reached by an icon at least 1 inch in its larger dimension.
			return new Rectangle(m_drawingArea.Location, m_icon.Size);
		}

		/// <summary>
		/// Measures the wrapped message at the message area's width and adds one extra line of
		/// height.
		/// </summary>
		private Size computeMessageSize(Graphics g, System.Drawing.Font font) {
			Size messageSize = g.MeasureString(this.m_message, font, m_messageArea.Width).ToSize();
			messageSize.Height += (int)font.GetHeight();
			// The message always reserves at least a fifth of the drawing height, and no less than
			// the icon's height.
			if (messageSize.Height < m_drawingArea.Height / 5) {
				messageSize.Height = m_drawingArea.Height / 5;
			}
			if (m_icon != null && m_iconArea.Height > messageSize.Height) {
				messageSize.Height = m_iconArea.Height;
			}
			return messageSize;
		}

		/// <summary>
		/// For example, a message of 200, spacing 12 and 2 buttons of 40 give 200 + 12 + 2*(40 +
		/// 12) = 316.
		/// </summary>
		private int computeRequiredHeight(Graphics g, System.Drawing.Font font) {
			return this.computeMessageSize(g, font).Height + m_controlSpacing + m_options.Length * (this.computeButtonHeight(g, font) + m_controlSpacing);
		}

		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		private delegate int ShowDelegate(IWin32Window ownerWindow, string dialogTitle, string messageText, System.Drawing.Icon messageIcon, string[] optionText, System.Drawing.Image[] optionImages);

		/// <summary>
		/// An owner-drawn button showing an optional square image to the left of a vertically
		/// centred caption. Its look tracks hover focus and mouse capture.
		/// </summary>
		private class DialogPromptButton : System.Windows.Forms.Button {
			private System.Drawing.Rectangle m_captionArea;
			private System.Drawing.StringFormat m_format;
			private System.Drawing.Rectangle m_imageArea;
			private int m_inset;

			/// <summary>
			/// The image is stored in the base Image property, which paintButton and OnResize check
			/// to decide whether to reserve the image square.
			/// </summary>
			public DialogPromptButton(System.Drawing.Image image, string text, System.Drawing.Font font, int inset) {
				this.Image = image;
				this.Text = text;
				this.Font = font;
				this.m_inset = inset;
				this.m_format = new System.Drawing.StringFormat();
				this.m_format.Alignment = System.Drawing.StringAlignment.Near;
				this.m_format.LineAlignment = System.Drawing.StringAlignment.Center;
			}

			/// <summary>
			/// Before raising Click, the button paints itself sunken in a very dark shade, then
			/// fades toward its normal back colour over 9 frames, 12 ms apart. This runs on the UI
			/// thread, so the dialog is held for roughly a tenth of a second.
			/// </summary>
			protected override void OnClick(System.EventArgs e) {
				Color backend = System.Windows.Forms.ControlPaint.DarkDark(this.BackColor);
				// The caption switches to a very light shade when the dark background is not
				// clearly brighter than the fore colour, so the text stays readable.
				Color textend = backend.GetBrightness() < 0.1 + this.ForeColor.GetBrightness() ? System.Windows.Forms.ControlPaint.LightLight(this.ForeColor) : this.ForeColor;
				const float ANIMATION_INTERVALS = 10;
				float rstart = backend.R, gstart = backend.G, bstart = backend.B;
				// Each step moves one tenth of the way from the dark colour back to BackColor. For
				// example, R going from 20 to 220 rises by 20 per frame.
				float rincr = (this.BackColor.R - rstart) / ANIMATION_INTERVALS, gincr = (this.BackColor.G - gstart) / ANIMATION_INTERVALS, bincr = (this.BackColor.B - bstart) / ANIMATION_INTERVALS;
				using (Graphics g = this.CreateGraphics()) {
					this.paintButton(g, backend, textend, System.Windows.Forms.Border3DStyle.Sunken);
				}
				using (Bitmap image = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height)) {
					// Animate
					for (int index = 1;  index < ANIMATION_INTERVALS;  index++) {
						// Each frame is drawn into an off-screen bitmap and then copied to the
						// screen in one call.
						using (Graphics g = Graphics.FromImage(image)) {
							this.paintButton(g, Color.FromArgb((int)(rstart + index * rincr), (int)(gstart + index * gincr), (int)(bstart + index * bincr)), textend, System.Windows.Forms.Border3DStyle.Sunken);
						}
						Thread.Sleep(12);
						using (Graphics g = this.CreateGraphics()) {
							g.DrawImage(image, 0, 0);
						}
					}
				}
				// base.OnClick raises Click, which reaches buttonClicked and hides the dialog only
				// after the animation has finished.
				base.OnClick(e);
			}

			/// <summary>
			/// The button repaints when it gains focus, so OnPaint can show the lighter focused
			/// background.
			/// </summary>
			protected override void OnGotFocus(System.EventArgs e) {
				this.Invalidate();
			}

			/// <summary>
			/// Hovering moves focus to the button, so the mouse highlight and the keyboard focus
			/// highlight are the same.
			/// </summary>
			protected override void OnMouseEnter(System.EventArgs e) {
				this.Focus();
			}

			/// <summary>
			/// The repaint after release clears the darkened, captured look.
			/// </summary>
			protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
				base.OnMouseUp(e);
				this.Invalidate();
			}

			/// <summary>
			/// A button held under the mouse, which has Capture, is drawn dark and sunken. A
			/// focused button is drawn light and raised. Any other button is drawn in its plain
			/// BackColor.
			/// </summary>
			protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
				Color background = this.Capture ? System.Windows.Forms.ControlPaint.DarkDark(this.BackColor) : this.Focused ? System.Windows.Forms.ControlPaint.LightLight(this.BackColor) : this.BackColor;
				Color foreground = background.GetBrightness() < 0.1 + this.ForeColor.GetBrightness() ? System.Windows.Forms.ControlPaint.LightLight(this.ForeColor) : this.ForeColor;
				this.paintButton(e.Graphics, background, foreground, this.Capture ? System.Windows.Forms.Border3DStyle.Sunken : System.Windows.Forms.Border3DStyle.Raised);
			}

			/// <summary>
			/// Recomputes the image and caption areas inside the inset. These areas are only set
			/// here, so they stay empty until the button is resized.
			/// </summary>
			protected override void OnResize(System.EventArgs e) {
				Rectangle carea = Rectangle.Inflate(this.ClientRectangle, -m_inset, -m_inset);
				if (this.Image != null) {
					// The image is a square as tall as the inner area, and the caption takes the
					// width to its right after one more inset.
					this.m_imageArea = new Rectangle(carea.Location, new Size(carea.Height, carea.Height));
					Point captionLocation = new Point(m_imageArea.Right + this.m_inset, carea.Y);
					Size captionSize = new Size(carea.Right - captionLocation.X, carea.Height);
					this.m_captionArea = new Rectangle(captionLocation, captionSize);
				} else {
					this.m_captionArea = carea;
				}
			}

			/// <summary>
			/// Fills the background, draws the 3D border, then draws the image and the caption.
			/// OnPaint and the OnClick animation both use it so that they look the same.
			/// </summary>
			private void paintButton(Graphics g, Color background, Color foreground, Border3DStyle borderStyle) {
				using (System.Drawing.SolidBrush backBrush = new System.Drawing.SolidBrush(background)) {
					g.FillRectangle(backBrush, this.ClientRectangle);
				}
				System.Windows.Forms.ControlPaint.DrawBorder3D(g, this.ClientRectangle, borderStyle);
				if (this.Image != null) {
					g.DrawImage(this.Image, m_imageArea);
				}
				using (System.Drawing.SolidBrush foreBrush = new System.Drawing.SolidBrush(foreground)) {
					g.DrawString(this.Text, this.Font, foreBrush, m_captionArea, this.m_format);
				}
			}
		}

		/// <summary>
		/// The result is -1 until a button is clicked, and buttonClicked then sets it to that
		/// button's index. OnClosing and the static Show methods both read this shared value.
		/// </summary>
		private class ResultHolder {
			public int result = -1;
		}		
	}
}
