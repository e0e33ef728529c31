using System.Drawing;

using Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
	/// <summary>
	/// Class FontSettings.
	/// </summary>
	public class FontSettings
	{
		#region Constructors

			/// <summary>
			/// Initializes default Font settings
			/// </summary>
		public FontSettings()
		{
			// Each assignment goes through its setter, but no handler can be attached yet, so no
			// change event fires here. CharacterCode stays 0 and CharSet stays null.
			CharSize = 16; // Set Char Size 16 (G2, G3), 24 - G1, G4
			Barcode = false; // By Default, Barcode property is false
			Bold = false; // By Default, Bold property is false
			Italic = false; // By Default, Italic property is false
			Underline = false; // By Default, Underline property is false
			CharSpacing = 0; // By Default, Char spacing is 0
			AlignType = AlignType.AlignTypeLeft; // By default, everything
			// align to left
			Font = 0; // Default Font ANK
			Rotation = false; // By Default, Rotation off
			Inverting = false; // By Default, Inverting off
			Smoothing = false; // By Default, Smoothing off
		}
		#endregion

		#region Events

		/// <summary>
		/// Every event passes EventArgs.Empty, so handlers read the new value from the sender.
		/// </summary>
		public event System.EventHandler CharSizeChanged;

		public event System.EventHandler BoldChanged;

		public event System.EventHandler ItalicChanged;

		public event System.EventHandler UnderlineChanged;

		public event System.EventHandler CharSpacingChanged;

		public event System.EventHandler AlignTypeChanged;

		public event System.EventHandler FontChanged;

		public event System.EventHandler RotationChanged;

		public event System.EventHandler InvertingChanged;

		public event System.EventHandler SmoothingChanged;

		public event System.EventHandler CharacterCodeChanged;

		public event System.EventHandler CharSetChanged;
		#endregion

		#region Event Raisers
		private void OnCharSizeChanged()
		{
			if (CharSizeChanged != null)
			{
				CharSizeChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnBoldChanged()
		{
			if (BoldChanged != null)
			{
				BoldChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnItalicChanged()
		{
			if (ItalicChanged != null)
			{
				ItalicChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnUnderlineChanged()
		{
			if (UnderlineChanged != null)
			{
				UnderlineChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnCharSpacingChanged()
		{
			if (CharSpacingChanged != null)
			{
				CharSpacingChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnAlignTypeChanged()
		{
			if (AlignTypeChanged != null)
			{
				AlignTypeChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnFontChanged()
		{
			if (FontChanged != null)
			{
				FontChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnRotationChanged()
		{
			if (RotationChanged != null)
			{
				RotationChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnInvertingChanged()
		{
			if (InvertingChanged != null)
			{
				InvertingChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnSmoothingChanged()
		{
			if (SmoothingChanged != null)
			{
				SmoothingChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnCharacterCodeChanged()
		{
			if (CharacterCodeChanged != null)
			{
				CharacterCodeChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnCharSetChanged()
		{
			if (CharSetChanged != null)
			{
				CharSetChanged(this, System.EventArgs.Empty);
			}
		}
		#endregion

		#region operations

		/// <summary>
		/// The Command arrays are only stored here; nothing in this class builds them from the
		/// settings or sends them.
		/// </summary>
		public byte[] CharSizeCommand { get; set; }

		public byte[] FontCommand { get; set; }

		public byte[] AlignTypeCommand { get; set; }

		public byte[] SmoothingCommand { get; set; }

		public byte[] InvertingCommand { get; set; }

		public byte[] RotationCommand { get; set; }

		public byte[] CharSpacingCommand { get; set; }

		public byte[] UnderlineCommand { get; set; }

		public byte[] ItalicCommand { get; set; }

		public byte[] BoldCommand { get; set; }

		public byte[] CharacterCodeCommand { get; set; }

		public byte[] CharSetCommand { get; set; }

		public bool QrCode { get; set; }

		public bool Barcode { get; set; }

		public bool BarcodeTypeC { get; set; }
		#endregion

		#region properties

		private int _charSize;

		/// <summary>
		/// Gets Character size, from min 16 to max 24, another is invalide
		/// </summary>
		public int CharSize
		{
			get => _charSize;
			set
			{
				// Any int is stored, and the event fires on every assignment, even when the value
				// is the same.
				_charSize = value;
				OnCharSizeChanged();
			}
		}

		private bool _bold;

		/// <summary>
		/// Gets/Sets Bold mode, on or off
		/// </summary>
		public bool Bold
		{
			get => _bold;
			set
			{
				_bold = value;
				OnBoldChanged();
			}
		}

		private bool _italic;

		/// <summary>
		/// Gets/Sets Italic mode, on or off
		/// </summary>
		public bool Italic
		{
			get => _italic;
			set
			{
				_italic = value;
				OnItalicChanged();
			}
		}

		private bool _underline;

		/// <summary>
		/// Gets/Sets underline mode, on or fff
		/// </summary>
		public bool Underline
		{
			get => _underline;
			set
			{
				_underline = value;
				OnUnderlineChanged();
			}
		}

		private int _charSpacing;

		/// <summary>
		/// Gets/Sets character spacing
		/// </summary>
		public int CharSpacing
		{
			get => _charSpacing;
			set
			{
				_charSpacing = value;
				OnCharSpacingChanged();
			}
		}

		private AlignType _alignType;

		/// <summary>
		/// Gets/Sets what align all printed items
		/// </summary>
		public AlignType AlignType {

			get => _alignType;
			set
			{
				_alignType = value;
				OnAlignTypeChanged();
			}
		}

		private int _font;

		/// <summary>
		/// Gets/Sets font
		/// </summary>
		public int Font
		{
			get => _font;
			set
			{
				_font = value;
				OnFontChanged();
			}
		}

		private bool _rotation;

		/// <summary>
		/// Get/Sets rotation mode, on or off
		/// </summary>
		public bool Rotation
		{
			get => _rotation;
			set
			{
				_rotation = value;
				OnRotationChanged();
			}
		}

		private bool _inverting;

		/// <summary>
		/// Gets/Sets invert mode, on or off
		/// </summary>
		public bool Inverting
		{
			get => _inverting;
			set
			{
				_inverting = value;
				OnInvertingChanged();
			}
		}

		private bool _smoothing;

		/// <summary>
		/// Gets/Sets smoothing mode, on or off
		/// </summary>
		public bool Smoothing
		{
			get => _smoothing;
			set
			{
				_smoothing = value;
				OnSmoothingChanged();
			}
		}

		private byte _characterCode;

		/// <summary>
		/// Gets/Sets character code
		/// </summary>
		public byte CharacterCode
		{
			get => _characterCode;
			set
			{
				_characterCode = value;
				OnCharacterCodeChanged();
			}
		}

		private byte[] _charSet;

		/// <summary>
		/// Keeps the caller's array itself, so later edits to that array raise no event.
		/// </summary>
		public byte[] CharSet
		{
			get => _charSet;
			set
			{
				_charSet = value;
				OnCharSetChanged();
			}
		}
		#endregion

		#region functions

		/// <summary>
		/// Gets a devices independent font by settings given
		/// </summary>
		/// <param name="fontSettings">Font Settings</param>
		/// <returns>Returns font object</returns>
		public static Font GetFont(FontSettings fontSettings)
		{

			// CharSize is used as the point size, so the default 16 gives 16 pt Arial. Only one
			// style applies: Bold wins over Underline, and Underline over Italic, so Bold with
			// Italic gives plain bold. The caller owns the returned Font and disposes it.
			Font font = new Font("Arial", fontSettings.CharSize, GraphicsUnit.Point);
			if (fontSettings.Bold)
			{
				font = new Font(font, FontStyle.Bold);
			}
			else if (fontSettings.Underline)
			{
				font = new Font(font, FontStyle.Underline);
			}
			else if (fontSettings.Italic)
			{
				font = new Font(font, FontStyle.Italic);
			}
			else
			{
				font = new Font(font, FontStyle.Regular);
			}

			return font;
		}

		/// <summary>
		/// Gets a devices independent string format by settings given
		/// </summary>
		/// <param name="fontSettings">Font settings</param>
		/// <returns>Returns string format object</returns>
		public static StringFormat GetStringFormat(FontSettings fontSettings)
		{
			// Word trimming matters only when text overflows the layout rectangle. An AlignType
			// outside the three cases keeps the default Near alignment.
			StringFormat stringFormat = new StringFormat
			{
				Trimming = StringTrimming.Word
			};
			switch (fontSettings.AlignType)
			{
				case AlignType.AlignTypeCenter:
					stringFormat.Alignment = StringAlignment.Center;
					break;
				case AlignType.AlignTypeRight:
					stringFormat.Alignment = StringAlignment.Far;
					break;
				case AlignType.AlignTypeLeft:
					stringFormat.Alignment = StringAlignment.Near;
					break;
				default:
					break;
			}

			return stringFormat;
		}

		public void Reset()
		{

		}
		#endregion
	}
}
