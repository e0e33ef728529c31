// Small working replacement for Gma.QrCodeNet.Encoding.Windows.Controls.QrCodeControl (a WinForms control showing
// a QR code of its Text), handing the QR encoding on to QRCoder.
using System;
using System.Drawing;
using System.Windows.Forms;
using QRCoder;

namespace Gma.QrCodeNet.Encoding.Windows.Controls
{
    public class QrCodeControl : Control
    {
        /// <summary>
        /// Pixels per module when the size is not capped by MaximumSize.
        /// </summary>
        private const int DefaultModuleSize = 4;

        /// <summary>
        /// QRCoder puts a quiet zone of this many modules around its matrix.
        /// </summary>
        private const int QrCoderQuietZone = 4;

        private ErrorCorrectionLevel _errorCorrectionLevel = ErrorCorrectionLevel.M;
        private QuietZoneModules _quietZoneModules = QuietZoneModules.Four;
        private bool[,] _modules = new bool[0, 0];

        public QrCodeControl()
        {
            BackColor = Color.White;
            ForeColor = Color.Black;
        }

        public ErrorCorrectionLevel ErrorCorrectionLevel
        {
            get { return _errorCorrectionLevel; }
            set
            {
                _errorCorrectionLevel = value;
                UpdateCode();
            }
        }

        public QuietZoneModules QuietZoneModules
        {
            get { return _quietZoneModules; }
            set
            {
                _quietZoneModules = value;
                UpdateCode();
            }
        }

        public override bool AutoSize
        {
            get { return base.AutoSize; }
            set
            {
                base.AutoSize = value;
                UpdateCode();
            }
        }

        public override Size MaximumSize
        {
            get { return base.MaximumSize; }
            set
            {
                base.MaximumSize = value;
                UpdateCode();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            UpdateCode();
        }

        /// <summary>
        /// Modules across, quiet zone included.
        /// </summary>
        private int SideModules => _modules.GetLength(0) + 2 * (int)_quietZoneModules;

        private int ModuleSize
        {
            get
            {
                var side = SideModules;
                if (side == 0)
                    return DefaultModuleSize;
                var limit = Math.Min(MaximumSize.Width > 0 ? MaximumSize.Width : int.MaxValue,
                                     MaximumSize.Height > 0 ? MaximumSize.Height : int.MaxValue);
                return Math.Max(1, Math.Min(DefaultModuleSize, limit / side));
            }
        }

        private void UpdateCode()
        {
            _modules = new bool[0, 0];
            if (!string.IsNullOrEmpty(Text))
            {
                using (var generator = new QRCodeGenerator())
                using (var data = generator.CreateQrCode(Text, ToEccLevel(_errorCorrectionLevel)))
                {
                    var matrix = data.ModuleMatrix;
                    var size = matrix.Count - 2 * QrCoderQuietZone;
                    _modules = new bool[size, size];
                    for (var row = 0; row < size; row++)
                        for (var column = 0; column < size; column++)
                            _modules[row, column] = matrix[row + QrCoderQuietZone][column + QrCoderQuietZone];
                }
            }

            if (AutoSize)
            {
                var side = Math.Max(1, SideModules * ModuleSize);
                Size = new Size(side, side);
            }
            Invalidate();
        }

        private static QRCodeGenerator.ECCLevel ToEccLevel(ErrorCorrectionLevel level)
        {
            switch (level)
            {
                case ErrorCorrectionLevel.L: return QRCodeGenerator.ECCLevel.L;
                case ErrorCorrectionLevel.Q: return QRCodeGenerator.ECCLevel.Q;
                case ErrorCorrectionLevel.H: return QRCodeGenerator.ECCLevel.H;
                default: return QRCodeGenerator.ECCLevel.M;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            var moduleSize = ModuleSize;
            var offset = (int)_quietZoneModules * moduleSize;
            using (var brush = new SolidBrush(ForeColor))
            {
                for (var row = 0; row < _modules.GetLength(0); row++)
                    for (var column = 0; column < _modules.GetLength(1); column++)
                        if (_modules[row, column])
                            e.Graphics.FillRectangle(brush, offset + column * moduleSize, offset + row * moduleSize, moduleSize, moduleSize);
            }
        }
    }
}
