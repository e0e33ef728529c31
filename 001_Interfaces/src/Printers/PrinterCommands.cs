namespace Interfaces.Printers
{
	/// <summary>
	/// Raw byte sequences for the receipt printer. Most entries are only a command prefix, and the
	/// caller appends the parameter bytes (alignment, size, mode flags) before sending. Each field
	/// is one shared, writable array, so writing into it changes what every later user sends.
	/// Several names hold identical bytes: DLE_EOT and DLE_EOT_n, ESC_S and ESC_s, ESC_SP and
	/// ESC_SP_n, ESC_a and ESC_a_n, ESC_t and ESC_t_n, ESC_n and ESC_p_vfd, ESC_under and
	/// ESC_DASH_n.
	/// </summary>
	public static class PrinterCommands
	{
		#region Status

		/// <summary>
		/// Returns the hexadecimal code of the status requested
		/// </summary>
		public static byte[] DLE_ENQ_n = { 0x10, 0x05 };

		/// <summary>
		/// Gets a barcode placed on the receipt. The number of the barcode must be set in the Tool Kit
		/// </summary>
		public static byte[] DLE_DC4 = { 0x10, 0x14, 0x08, 0x01, 0x03, 0x14, 0x01, 0x06, 0x02, 0x08 };

		/// <summary>
		/// Transmits the selected printer status
		/// </summary>
		public static byte[] DLE_EOT = { 0x10, 0x04 };

		/// <summary>
		/// Returns the status of the printer
		/// </summary>
		public static byte[] DLE_EOT_n = { 0x10, 0x04 };

		/// <summary>
		/// Transmits the printer status, receipt status, journal status
		/// </summary>
		public static byte[] DLE_EOT_1 = { 0x10, 0x04, 0x01 };

		/// <summary>
		/// Transmits the printer status, receipt status, journal status, nonsenced status, and connector pin 3 status.
		/// </summary>
		public static byte[] DLE_EOT_14 = { 0x10, 0x04, 0x14 };

		#endregion

		#region Emulation

		/// <summary>
		/// Allows to print undefined symbol
		/// </summary>
		public static byte[] ESC = { 0x1B };

		/// <summary>
		/// Initializes the printer
		/// </summary>
		public static byte[] ESC_i = { 0x1B, 0x69 };

		/// <summary>
		/// Selects the justification (Left,center,right) of the printed data
		/// </summary>
		public static byte[] ESC_a = { 0x1B, 0x61 };

		/// <summary>
		/// Selects the standard mode
		/// </summary>
		public static byte[] ESC_S = { 0x1B, 0x53 };

		/// <summary>
		/// Executes cutting of receipt
		/// </summary>
		public static byte[] ESC_RV = { 0x1D, 0x5C };

		/// <summary>
		/// Selects the Page mode
		/// </summary>
		public static byte[] ESC_O = { 0x1B, 0x4F, 0x00 };

		#endregion

		#region Character

		/// <summary>
		/// Allows to print receipt
		/// </summary>
		public static byte[] ESC_s = { 0x1B, 0x53 };

		/// <summary>
		/// Allows to print receipt
		/// </summary>
		public static byte[] ESC_d = { 0x1B, 0x64 };

		/// <summary>
		/// Sets the character code table
		/// </summary>
		public static byte[] ESC_t = { 0x1B, 0x74 };

		/// <summary>
		/// Rotate character 90 degreed
		/// </summary>
		public static byte[] ESC_v = { 0x1B, 0x76 };

		/// <summary>
		/// Selects the font for ANK character (A or B)
		/// </summary>
		public static byte[] ESC_p = { 0x1B, 0x70 };

		/// <summary>
		/// Sets the right side character space amount
		/// </summary>
		public static byte[] ESC_SP = { 0x1B, 0x20 };

		/// <summary>
		/// Sets the selection of character fonts and type styles
		/// </summary>
		public static byte[] ESC_mode = { 0x1B, 0x21 };

		/// <summary>
		/// Sets the absolute print position from the start position of the line
		/// </summary>
		public static byte[] ESC_pos = { 0x1B, 0x24 };

		/// <summary>
		/// Controls the underline
		/// </summary>
		public static byte[] ESC_under = { 0x1B, 0x2D };

		/// <summary>
		/// Cancels the setting of line spacing
		/// </summary>
		public static byte[] ESC_def = { 0x1B, 0x32 };

		/// <summary>
		/// Sets character mode
		/// </summary>
		public static byte[] ESC_M_n = { 0x1B, 0x4D };

		/// <summary>
		/// Enables and disables the automatic line feed function for received data
		/// </summary>
		public static byte[] ESC_RS_E = { 0x1B, 0x1E, 0x46 };

		/// <summary>
		/// Turns emphasized mode on or off
		/// </summary>
		public static byte[] ESC_E_n = { 0x1B, 0x45 };

		/// <summary>
		/// Aligns printed characters in one line
		/// </summary>
		public static byte[] ESC_a_n = { (byte)27, (byte)97 };

		/// <summary>
		/// Selects character horizontal tab positions
		/// </summary>
		public static byte[] ESC_h_p = { 0x1B, 0x44 };

		/// <summary>
		/// Sets character spacing
		/// </summary>
		public static byte[] ESC_SP_n = { 0x1B, 0x20 };

		/// <summary>
		/// Turms italic mode on or off
		/// </summary>
		public static byte[] ESC_4_n = { 0x1B, 0x34 };

		/// <summary>
		/// Advances print position vertically in single pixel increments
		/// </summary>
		public static byte[] ESC_J_n = { 0x1B, 0x4A };

		/// <summary>
		/// Turns rotated character printing mode on or off
		/// </summary>
		public static byte[] ESC_V_n = { 0x1B, 0x56 };

		/// <summary>
		/// Selects peripheral device
		/// </summary>
		public static byte[] ESC_n = { 0x1B, 0x3D };

		/// <summary>
		/// Selects emphasized mode
		/// </summary>
		public static byte[] ESC_G_n = { 0x1B, 0x47 };

		/// <summary>
		/// Advances print position vertically by a user-defined amount
		/// </summary>
		public static byte[] ESC_R_n = { 0x1B, 0x52 };

		/// <summary>
		/// Sets line feed amount
		/// </summary>
		public static byte[] ESC_l_sp = { 0x1B, 0x33 };

		/// <summary>
		/// For VFD display, selects to use peripheral device unit n
		/// </summary>
		public static byte[] ESC_p_vfd = { 0x1B, 0x3D };

		/// <summary>
		/// Selects font in character mode
		/// </summary>
		public static byte[] ESC_T_n = { 0x1B, 0x54 };

		/// <summary>
		/// Selects 1/2 pt (point) height character mode on or off
		/// </summary>
		public static byte[] ESC_t_n = { 0x1B, 0x74 };

		#endregion

		#region Barcode

		/// <summary>
		/// Transmits the content of the barcode you store in another device
		/// </summary>
		public static byte[] ESC_E_nEnd = { 0x1B, 0x46 };

		/// <summary>
		/// Allows to print barcode in standard channel
		/// </summary>
		public static byte[] ESC_B_S = { // ESC+(A)+(B)
										 0x1B, 0x42, 0x53, 0x00, 0x00, 0x00, 0x00,
		// (C)+(F)+(H1)+(H2)+(H3)+(H4)+(H5)+(H6)
										 0x00, 0x00, 0x90, 0x06, 0x02, 0x02
		};

		/// <summary>
		/// Allows to print barcode in other channel
		/// </summary>
		public static byte[] ESC_B_W_n = { 0x1B, 0x42, 0x57, 0x00 };

		#endregion

		#region Advanced Commands

		/// <summary>
		/// Initializes the printer as well as the Tool Kit application settings based on the receipt settings
		/// </summary>
		public static byte[] ESC_AND = { 0x1B, 0x40 };

		/// <summary>
		/// Requests the font description of the specified hexadecimal character to be transmitted as a 24-dot-wide by 24-dot-high
		/// bit image
		/// </summary>
		public static byte[] ESC_WHAT = { 0x1B, 0x3F };

		/// <summary>
		/// Generates a bit image in a specified area
		/// </summary>
		public static byte[] ESC_BRACE_n = { 0x1B, 0x7B };

		/// <summary>
		/// Turns underline mode on or off
		/// </summary>
		public static byte[] ESC_DASH_n = { 0x1B, 0x2D };

		/// <summary>
		/// Allows to transmit printer status and model name
		/// </summary>
		public static byte[] ESC_RS = { 0x1b, 0x52, 0x53 };

		/// <summary>
		/// Ask printer status, formatting
		/// </summary>
		public static byte[] ESC_ENQ_c = { 0x1B, 0x05, 99 };

		/// <summary>
		/// Ask printer working
		/// </summary>
		public static byte[] ESC_ENQ_001 = { 0x1B, 0x05, 0x01 };

		/// <summary>
		/// Ask printer error
		/// </summary>
		public static byte[] ESC_ENQ_002 = { 0x1B, 0x05, 0x02 };

		/// <summary>
		/// Ask printer ACK
		/// </summary>
		public static byte[] ESC_ENQ_006 = { 0x1B, 0x05, 0x06 };

		/// <summary>
		/// Ask printer BEL
		/// </summary>
		public static byte[] ESC_ENQ_007 = { 0x1B, 0x05, 0x07 };

		/// <summary>
		/// Ask printer TAB
		/// </summary>
		public static byte[] ESC_ENQ_009 = { 0x1B, 0x05, 0x09 };

		//<summary>
		//Fonts
		//</summary>
		public static byte[] ESC_Font1 = { 0x1b, 0x21, 0x05 };

		#endregion

		#region Barcodes

		/// <summary>
		/// Prefix only: the one-byte height follows it, within the range given in the trailing
		/// note.
		/// </summary>
		public static byte[] GS_h =
			{ 0x1D, 0x68 }; // Задає лінійний штрих-код, висоту штрих-коду в точках (0...252=>12...252)
		/// <summary>
		/// Already carries a third byte after the prefix. GS_k_m_n holds the same first two bytes
		/// without it.
		/// </summary>
		public static byte[] GS_k = { 0x1D, 0x6B, 0x45 };
		public static byte[] GS_w = { 0x1D, 0x77 }; // Width
		public static byte[] GS_Code_A = { 0x7b, 0x42 };
		/// <summary>
		/// The three HRI entries are GS_H with the position byte already appended.
		/// </summary>
		public static byte[] HRI_AbovBarcode = { 0x1D, 0x48, 0x31 }; // Print barcode alternative above barcode
		public static byte[] HRI_BelowBarcode = { 0x1D, 0x48, 0x32 };
		public static byte[] HRI_Both = { 0x1D, 0x48, 0x33 };
		#endregion

		#region Character

		/// <summary>
		/// Same bytes as GS_WOW_n; the size byte follows.
		/// </summary>
		public static byte[] GS_c_s = { 0x1D, 0x21 }; // (0x1d 0x21 0x00...-0x70)x=0x07.., where x is the size of character
		public static byte[] GS_H = { 0x1D, 0x48 };
		/// <summary>
		/// Prefix only. GS_V_m_n is this prefix with both parameter bytes already attached.
		/// </summary>
		public static byte[] GS_V_0 = { 0x1D, 0x56 };
		public static byte[] GS_L = { 0x1D, 0x4C };

		#endregion

		#region Misc

		public static byte[] GS_WOW_n = { 0x1D, 0x21 };
		/// <summary>
		/// 66 is the decimal form of the 0x42 in the trailing note, so m and n are included and the
		/// array is sent as is.
		/// </summary>
		public static byte[] GS_V_m_n = {
											0x1D, 0x56, 66, 0x00
										}; //GS + ‘V’ + m + n, where m=0x42, n=0x00
		public static byte[] GS_k_m_n = { 0x1D, 0x6B };
		public static byte[] GS_ASB_F = new byte[] { 0x1D, 0xE0, 0x0F }; // ASB function turn on
		public static byte[] GS_I_n = { 0x1D, 0x49 }; //Transmits the printer ID specified by n

		public static byte[] GS_e_n =
			{ 0x1D, 0x65 }; //Sets or cancels the black mark sensor when the black mark used for vertical tracking is detected
		public static byte[] GS_P_x_y = { 0x1D, 0x50 }; //Sets the horizontal and vertical motion units to x and y respectively
		public static byte[] GS_R_0 = { 0x1D, 0x52, 0x30 }; // Drawer 0 Kick, operation of the receipt printer cash drawer
		public static byte[] GS_a_n_E = { 0x1D, 0x61, 0x0E }; //Enables or disables ASB according to the setting
		public static byte[] GS_a_n_1 = { 0x1D, 0x61, 0x01 }; //Sets whether to transmit ASB status
		public static byte[] GS_B_n = { 0x1D, 0x62 }; //Turns white/black reverse print mode on or off
		public static byte[] GS_r_n = { 0x1D, 0x72 }; //Transmits status
		/// <summary>
		/// GS_t_A is this sequence with 0x0A already appended.
		/// </summary>
		public static byte[] GS_t = { 0x1B, 0x1D, 0x74 };
		public static byte[] GS_t_A = new byte[] { 0x1B, 0x1D, 0x74, 0x0A };

		#endregion

		/// <summary>
		/// A one-byte array holding zero, not an empty array, so sending None still transmits one
		/// byte.
		/// </summary>
		public static byte[] None = new byte[1];

		public static byte[] LF = { 0x0A };
		public static byte[] FF = { 0x0C };
		public static byte[] CR = { 0x0D };
		public static byte[] RS = { 0x1E };
		public static byte[] ENQ = { 0x05 };
	}
}
